/*
 * Table row recording a payment against an appointment, with its amount, transaction id, status,
 * response text and mode; CreatedDate defaults to local construction time.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class AppointmentPaymentEntity
    {
        [Key]
        public int Id { get; set; }
        public int AppointmentId { get; set; }
        public int? UserId { get; set; }
        public decimal? Amount { get; set; }
        public string TransactionId { get; set; }
        public string Status { get; set; }
        public string Response { get; set; }
        public int? ServiceId { get; set; }
        public string PaymentMode { get; set; }
        /// <summary>
        /// Starts as an empty string, so a new row is never null here unless set explicitly.
        /// </summary>
        public string ZohoPaymentId { get; set; } = string.Empty;
        public DateTime? CreatedDate { get; set; } = DateTime.Now;
    }
}
