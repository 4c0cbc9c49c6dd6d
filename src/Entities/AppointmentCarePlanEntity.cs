/*
 * Table row holding care plan text for one appointment, keyed by AppointmentCarePlanId; both
 * timestamps default to local time when the object is constructed, not when it is saved.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class AppointmentCarePlanEntity
    {
        [Key]
        public int AppointmentCarePlanId { get; set; }
        public int AppointmentId { get; set; }
        public string CarePlanContent { get; set; }
        public int? AddedBy { get; set; }
        public DateTime CreatedDate { get; set; } = DateTime.Now;
        public DateTime UpdatedDate { get; set; } = DateTime.Now;
    }
}
