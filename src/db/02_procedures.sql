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
-- the appointments a user sees: the administrator all, a patient his own, a driver those he drives to, others those they are a clinician of
CREATE PROCEDURE hth_GetAllAppointmentsByRole @RoleId int, @UserId int
AS
SELECT * FROM AppointmentInfo
WHERE @RoleId = 1 OR (@RoleId = 5 AND PatientId = @UserId) OR (@RoleId = 11 AND DriverId = @UserId)
    OR (@RoleId NOT IN (1, 5, 11) AND AppointmentId IN (SELECT AppointmentId FROM AppointmentResources WHERE ClinicianId = @UserId))
ORDER BY AppointmentId DESC
GO
CREATE PROCEDURE hth_GetAllAppointmentsByRoleNew @PatientId int
AS
SELECT * FROM AppointmentInfo
WHERE PatientId = @PatientId
ORDER BY AppointmentId DESC
GO
-- counts of the appointments the user sees (as in hth_GetAllAppointmentsByRole) between two dates (yyyy-MM-dd), of one portfolio or (0) all
CREATE PROCEDURE hth_AppointmentDashboard @UserId int, @FromDate varchar(10), @ToDate varchar(10), @portfolioId int
AS
SELECT COUNT(*) AS TotalAppointments, COUNT(DISTINCT a.PatientId) AS TotalPatients,
    SUM(CASE WHEN a.Status = 'Confirmed' THEN 1 ELSE 0 END) AS Confirmed,
    SUM(CASE WHEN a.Status = 'Completed' THEN 1 ELSE 0 END) AS Completed,
    SUM(CASE WHEN a.Status = 'WaitList' THEN 1 ELSE 0 END) AS WaitList,
    SUM(CASE WHEN a.Status = 'Cancelled' THEN 1 ELSE 0 END) AS Cancelled
FROM Appointments a
WHERE SUBSTRING(COALESCE(a.StartTime, a.PreferredDate), 1, 10) BETWEEN @FromDate AND @ToDate
    AND (@portfolioId = 0 OR a.PortfolioId = @portfolioId)
    AND (@UserId IN (SELECT UserId FROM Users WHERE RoleId = 1) OR a.PatientId = @UserId OR a.DriverId = @UserId
        OR a.AppointmentId IN (SELECT AppointmentId FROM AppointmentResources WHERE ClinicianId = @UserId))
GO
CREATE PROCEDURE hth_GetAllTodayAppointments
AS
SELECT a.AppointmentId, a.PatientId, u.UserName AS PatientName, a.StartTime, a.EndTime, a.Status
FROM Appointments a
JOIN Users u ON u.UserId = a.PatientId
WHERE SUBSTRING(a.StartTime, 1, 10) = FORMAT(GETDATE(), 'yyyy-MM-dd')
ORDER BY a.StartTime
GO
-- the times a clinician is booked on a date (yyyy-MM-dd)
CREATE PROCEDURE hth_GetPhysicianSlots @PhysicianId int, @Date varchar(10)
AS
SELECT a.AppointmentId, a.StartTime, a.EndTime
FROM Appointments a
JOIN AppointmentResources r ON r.AppointmentId = a.AppointmentId
WHERE r.ClinicianId = @PhysicianId AND SUBSTRING(a.StartTime, 1, 10) = @Date AND COALESCE(a.Status, '') <> 'Cancelled'
ORDER BY a.StartTime
GO
-- the active clinicians with no appointment (not cancelled) overlapping the given times
CREATE PROCEDURE hth_GetAvlPhysiciansBetweenGivenSlotsNew @StartTime varchar(20), @EndTime varchar(20)
AS
SELECT u.UserId, u.UserName, u.Email, u.Mobile, u.DOB, u.RoleId, u.AddedBy, u.Status, u.TermsCondStatus, u.CredStatus, u.Image, u.Gender, u.IsPasswordChange
FROM Users u
WHERE u.RoleId = 3 AND u.Status = 'Active' AND u.UserId NOT IN (
    SELECT r.ClinicianId FROM AppointmentResources r JOIN Appointments a ON a.AppointmentId = r.AppointmentId
    WHERE COALESCE(a.Status, '') <> 'Cancelled' AND a.StartTime < @EndTime AND a.EndTime > @StartTime)
ORDER BY u.UserName
GO
-- the active drivers with no appointment (not cancelled) overlapping the given times
CREATE PROCEDURE hth_GetAvlDriversBetweenGivenSlotsNew @StartTime varchar(20), @EndTime varchar(20)
AS
SELECT u.UserId, u.UserName, u.Mobile, d.DrivingLicenceNumber, d.LiecenceType, d.ValidityDate, u.Status, d.AmbulanceId
FROM Users u
JOIN Driver d ON d.UserId = u.UserId
WHERE u.Status = 'Active' AND u.UserId NOT IN (
    SELECT a.DriverId FROM Appointments a
    WHERE a.DriverId IS NOT NULL AND COALESCE(a.Status, '') <> 'Cancelled' AND a.StartTime < @EndTime AND a.EndTime > @StartTime)
ORDER BY u.UserName
GO
-- cancels an appointment and keeps the reason; no row when the appointment does not exist
CREATE PROCEDURE hth_CancelAppointments @appointmentId int, @CancelationReason nvarchar(500)
AS
UPDATE Appointments SET Status = 'Cancelled', UpdatedDate = GETDATE() WHERE AppointmentId = @appointmentId;
INSERT INTO AppointmentOptional (AppointmentId, CancelationReason, CreatedDate)
SELECT AppointmentId, @CancelationReason, GETDATE() FROM Appointments WHERE AppointmentId = @appointmentId;
SELECT 'Cancelled' AS Status, CancelationReason AS Message FROM AppointmentOptional
WHERE AppointmentId = @appointmentId AND AppointmentOptionalId = (SELECT MAX(AppointmentOptionalId) FROM AppointmentOptional WHERE AppointmentId = @appointmentId)
GO
