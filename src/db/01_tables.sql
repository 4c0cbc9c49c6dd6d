-- Tables that only the procedures read (EF's EnsureCreated makes the others). Run by the start on a new database.
CREATE TABLE Config (
    ConfigKey nvarchar(100) NOT NULL PRIMARY KEY,
    ConfigValue nvarchar(1000) NULL
)
GO
-- the lab tests of a lab package
CREATE TABLE LabPackageTest (
    LabPackageId int NOT NULL,
    LabTestId int NOT NULL,
    PRIMARY KEY (LabPackageId, LabTestId)
)
GO
