/*
 * Appointment row keyed by AppointmentId: patient, times, status, optional service, portfolio and
 * package links, location, driver times, payment figures and audit fields.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class AppointmentEntity
    {
        [Key]
        public int AppointmentId { get; set; }
        public int PatientId { get; set; }
        /// <summary>
        /// Times and dates are strings, so their format and ordering depend on whatever writes
        /// them.
        /// </summary>
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Status { get; set; }
        public string TeleConsultation { get; set; }
        public int? ServiceId { get; set; }
        public int? PortfolioId { get; set; }
        public int? PackageId { get; set; }
        public string PreferredDate { get; set; }
        public string PreferredTime { get; set; }
        public string PreferredGender { get; set; }
        public string Address { get; set; }
        public string Lat { get; set; }
        public string Lng { get; set; }
        public string InTime { get; set; }
        public string OutTime { get; set; }
        public int? DriverId { get; set; }
        public string DriverInTime { get; set; }
        public string DriverOutTime { get; set; }
        public string PaymentType { get; set; }
        public string PaymentStatus { get; set; }
        /// <summary>
        /// Money uses decimal, which keeps cents exact, e.g. 10.10 + 0.20 gives exactly 10.30; null
        /// means no value was set, which is not the same as zero.
        /// </summary>
        public decimal? AppointmentCost { get; set; }
        public decimal? TotalAppointmentCost { get; set; }
        public decimal? PaidAmount { get; set; }
        public decimal? AdditionalCharges { get; set; }
        public string AdditionalChargesReason { get; set; }
        /// <summary>
        /// IsConsentSend is a nullable bool, while IsMarkAsCompleted is a string.
        /// </summary>
        public bool? IsConsentSend { get; set; }
        public string IsMarkAsCompleted { get; set; }
        public string ZohoInvoiceId { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
