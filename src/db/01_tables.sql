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
-- an appointment with its patient, service, portfolio, clinicians and driver: the rows of the appointment lists (AllAppointmentInfo)
CREATE VIEW AppointmentInfo AS
SELECT a.AppointmentId, a.StartTime, a.EndTime, a.PatientId, a.AddedBy, a.Status, a.CreatedDate, a.UpdatedDate, a.TeleConsultation,
    a.PaymentType, a.PaymentStatus, a.ServiceId, a.PreferredDate, a.PreferredTime, a.InTime, a.OutTime, a.Lat, a.Lng, a.DriverId,
    a.IsConsentSend, a.Address, a.PreferredGender, s.ServiceName, p.PortfolioName, u.UserName AS PatientName, d.UserName AS DriverName,
    u.Mobile AS PatientMobile, d.Mobile AS DriverMobile, t.JsonContent, a.PortfolioId, a.AppointmentCost, a.TotalAppointmentCost,
    r.ClinicianId, c.UserName AS ClinicianName, s.ArabicServiceName, u.Gender AS PatientGender, u.DOB AS PatientDob, a.PaidAmount,
    a.AdditionalCharges, a.AdditionalChargesReason, pd.NationalId, pd.PatientMRN,
    (SELECT STRING_AGG(o.UserName, ', ') FROM AppointmentResources x JOIN Users o ON o.UserId = x.ClinicianId
        WHERE x.AppointmentId = a.AppointmentId AND x.Id <> r.Id) AS RemainingClinician,
    a.DriverInTime, a.DriverOutTime, pd.Height, pd.Weight, pd.Country, pd.NationalAddress, pd.MaritalStatus,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM Appointments e WHERE e.PatientId = a.PatientId AND e.AppointmentId < a.AppointmentId) THEN 0 ELSE 1 END AS bit) AS IsFirstAppointment,
    (SELECT MAX(o.CancelationReason) FROM AppointmentOptional o WHERE o.AppointmentId = a.AppointmentId) AS CancelationReason,
    a.PackageId, a.IsMarkAsCompleted
FROM Appointments a
JOIN Users u ON u.UserId = a.PatientId
LEFT JOIN PatientDetails pd ON pd.PatientId = a.PatientId
LEFT JOIN Service s ON s.ServiceId = a.ServiceId
LEFT JOIN Portfolio p ON p.PortfolioId = a.PortfolioId
LEFT JOIN Users d ON d.UserId = a.DriverId
LEFT JOIN AppointmentTran t ON t.AppointmentId = a.AppointmentId
LEFT JOIN AppointmentResources r ON r.Id = (SELECT MIN(f.Id) FROM AppointmentResources f WHERE f.AppointmentId = a.AppointmentId)
LEFT JOIN Users c ON c.UserId = r.ClinicianId
GO
