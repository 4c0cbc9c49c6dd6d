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
-- a patient: the user with his patient details
CREATE PROCEDURE PKG_GetPatientDetailsInfo @UserId int
AS
SELECT u.UserId, u.UserName, u.Email, u.Mobile, u.alternateMobileNumber, u.DOB, u.Gender, u.Status, u.Image,
    d.PatientId, d.FamilyHeadId, d.NationalId, d.PatientMRN, d.ZohoReferenceId, d.SSN, d.MaritalStatus, d.AddressType,
    d.Address1, d.Address2, d.City, d.State, d.Zip, d.Country, d.MotherName, d.EmergencyContact, d.EmergencyPhone,
    d.HomePhone, d.WorkPhone, d.MobilePhone, d.ContactEmail, d.NationalAddress, d.Cluster, d.NeighbourhodDistric, d.PHC,
    d.UniqueFamilyIdentifier, d.EmployeementStatus, d.Elgibility, d.HealthInsurance, d.LanguageKnown, d.Profession,
    d.EducationStatus, d.Height, d.Weight, d.LevelOfActivity, d.EmpType, d.HealthInfo, d.InsuranceCompany
FROM Users u
JOIN PatientDetails d ON d.PatientId = u.UserId
WHERE u.UserId = @UserId
GO
-- the family members registered under a family head, newest first
CREATE PROCEDURE PKG_Get_Patient_Family_Members @UserId int
AS
SELECT f.Id, f.FamilyHeadId, f.Relation, f.AddedBy, f.CreatedDate, f.UpdatedDate, m.UserId, m.UserName,
    a.UserName AS AddedByName, h.UserName AS FamilyHeadName, m.Email, m.Gender, m.Mobile, m.DOB, d.NationalId, m.Status
FROM UserFamilyMembers f
JOIN Users m ON m.UserId = f.MemberId
JOIN Users h ON h.UserId = f.FamilyHeadId
LEFT JOIN Users a ON a.UserId = f.AddedBy
LEFT JOIN PatientDetails d ON d.PatientId = f.MemberId
WHERE f.FamilyHeadId = @UserId
ORDER BY f.Id DESC
GO
