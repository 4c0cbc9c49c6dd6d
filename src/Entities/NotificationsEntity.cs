/*
 * Notification row keyed by NotificationId for one UserId, with type, content, admin content, file
 * path, a string IsRead and creation date.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class NotificationsEntity
    {
        [Key]
        public int NotificationId { get; set; }
        public string Type { get; set; }
        public string Content { get; set; }
        public string AdminContent { get; set; }
        public string FilePath { get; set; }
        public int UserId { get; set; }
        public string IsRead { get; set; }
        public DateTime? CreatedDate { get; set; }
    }
}
