/*
 * Status change body; UserController.UpdateUserStatus passes on only Id and Status and leaves the
 * payment and consent fields unread.
 */
namespace DORNEVIO.Entities
{
    public class StatusUpdate
    {
        public int Id { get; set; }
        public string Status { get; set; }
        public string PaymentType { get; set; }
        public decimal? PaidAmount { get; set; }
        public bool? IsConsentSend { get; set; }
    }
}
