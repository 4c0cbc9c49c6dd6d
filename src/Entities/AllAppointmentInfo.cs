/*
 * Defines three keyless EF Core shapes for appointment data read from query results rather than
 * tables. The first is a wide appointment row that joins patient, driver, clinician, service,
 * portfolio and payment details. The second is a narrower billing row, and the third pairs an
 * appointment id with comments. Being keyless, none of them is tracked or saved through
 * SaveChanges.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DORNEVIO.Entities
{
    /// <summary>
    /// Keyless because the row has no primary key. The DbContext binds this type to two
    /// procedure-result sets, and raw-SQL materialization needs a column for every property here,
    /// matched by name.
    /// </summary>
    [Keyless]
    public class AllAppointmentInfo
    {
        /// <summary>
        /// Non-nullable, so a NULL in this column makes the row fail to materialize; the nullable
        /// ids below accept NULL.
        /// </summary>
        public int AppointmentId { get; set; }
        /// <summary>
        /// Times and dates are kept as text in whatever format the query returns, so compare or
        /// sort them only after parsing.
        /// </summary>
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int PatientId { get; set; }
        public int? AddedBy { get; set; }
        public string Status { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public string TeleConsultation { get; set; }
        public string PaymentType { get; set; }
        public string PaymentStatus { get; set; }
        public int? ServiceId { get; set; }
        public string PreferredDate { get; set; }
        public string PreferredTime { get; set; }
        public string InTime { get; set; }
        public string OutTime { get; set; }
        public string Lat { get; set; }
        public string Lng { get; set; }
        public int? DriverId { get; set; }
        public bool? IsConsentSend { get; set; }
        public String Address { get; set; }
        public string PreferredGender { get; set; }
        public string ServiceName { get; set; }
        public string PortfolioName { get; set; }
        public string PatientName { get; set; }
        public string DriverName { get; set; }
        public string PatientMobile { get; set; }
        public string DriverMobile { get; set; }
        public string JsonContent { get; set; }
        public int? PortfolioId { get; set; }
        public decimal? AppointmentCost { get; set; }
        public decimal? TotalAppointmentCost { get; set; }
        public int? ClinicianId { get; set; }
        public string ClinicianName { get; set; }
        public string ArabicServiceName { get; set; }
        public string PatientGender { get; set; }
        public string PatientDob { get; set; }
        public decimal? PaidAmount { get; set; }
        public decimal? AdditionalCharges { get; set; }
        public string AdditionalChargesReason { get; set; }
        public string NationalId { get; set; }
        public string PatientMRN { get; set; }
        public string RemainingClinician { get; set; }
        public string DriverInTime { get; set; }
        public string DriverOutTime { get; set; }
        public string Height { get; set; }
        public string Weight { get; set; }
        public string Country { get; set; }
        public string NationalAddress { get; set; }
        public string MaritalStatus { get; set; }
        public bool? IsFirstAppointment { get; set; }
        public string CancelationReason { get; set; }
        public int? PackageId { get; set; }
        /// <summary>
        /// Text rather than a flag, so callers compare it as a string.
        /// </summary>
        public string IsMarkAsCompleted { get; set; }
    }

    /// <summary>
    /// Billing row whose appointment and patient ids are nullable, so rows missing those ids still
    /// load.
    /// </summary>
    [Keyless]
    public class AppointmentBillInfo
    {
        public int? AppointmentId { get; set; }
        public string AppointmentName { get; set; }
        public string Status { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int? PatientId { get; set; }
        public string PatientName { get; set; }
        public int? PhysicianId { get; set; }
        public string? ReferralPhysicianName { get; set; }
        public int? HospitalId { get; set; }
        public string? HospitalName { get; set; }
        public decimal? AppointmentCost { get; set; }
    }

    /// <summary>
    /// Keyless pair of an appointment id and free-text comments, never tracked by EF Core.
    /// </summary>
    [Keyless]
    public class CancelAppointment
    {
        public int AppointmentId { get; set; }
        public string Comments { get; set; }
    }
}
