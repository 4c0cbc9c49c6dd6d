/*
 * Records a credential status value for a user with comments and an optional temporary approval
 * date; Status defaults to "Active" and AddedDate to construction time.
 */
namespace DORNEVIO.Entities
{
    public class UserStatusLog
    {
        public int UserStatusLogId { get; set; }
        public int UserId { get; set; }
        public int CredStatus { get; set; }
        public int? AddedBy { get; set; }
        public string? Comments { get; set; }
        public DateTime? TempApproveDate { get; set; }
        public string? Status { get; set; } = "Active";
        public DateTime? AddedDate { get; set; } = DateTime.Now;
    }
}
