-- The stored procedures the code EXECs, in SQL that SQL Server and the SQL Server stand-in both run.
CREATE PROCEDURE hth_GetConfigValues
AS
SELECT ConfigKey, ConfigValue FROM Config
GO
CREATE PROCEDURE hth_GetAllMedicine
AS
SELECT m.MedicineId, m.MedicineName, m.MedicineCategoryId, c.CategoryName, m.ManufacturerId, f.ManufacturerName, m.Status
FROM Medicine m
LEFT JOIN MedicineCategory c ON c.MedicineCategoryId = m.MedicineCategoryId
LEFT JOIN Manufacturer f ON f.ManufacturerId = m.ManufacturerId
ORDER BY m.MedicineName
GO
CREATE PROCEDURE hth_GetMedicineStockDetails
AS
SELECT m.MedicineId, m.MedicineName, c.CategoryName, f.ManufacturerName, COALESCE(m.Quantity, 0) AS Quantity
FROM Medicine m
LEFT JOIN MedicineCategory c ON c.MedicineCategoryId = m.MedicineCategoryId
LEFT JOIN Manufacturer f ON f.ManufacturerId = m.ManufacturerId
ORDER BY m.MedicineName
GO
CREATE PROCEDURE hth_GetAllAvailableMedicine
AS
SELECT MedicineId, MedicineName, Quantity
FROM Medicine
WHERE Status = 'Active' AND Quantity > 0
ORDER BY MedicineName
GO
-- the active lab tests that the lab package does not hold yet
CREATE PROCEDURE hth_GetFilteredLabTests @LabPackageId int
AS
SELECT LabTestId, LabTestName, Cost
FROM LabTest
WHERE Status = 'Active' AND LabTestId NOT IN (SELECT LabTestId FROM LabPackageTest WHERE LabPackageId = @LabPackageId)
ORDER BY LabTestName
GO
CREATE PROCEDURE hth_GetLabTestsByPackageId @LabPackageId int
AS
SELECT t.LabTestId, t.LabTestName, t.Cost
FROM LabTest t
JOIN LabPackageTest p ON p.LabTestId = t.LabTestId
WHERE p.LabPackageId = @LabPackageId
ORDER BY t.LabTestName
GO
