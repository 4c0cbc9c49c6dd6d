/*
 * Table row holding a cancellation reason for an appointment; CreatedDate defaults to local
 * construction time, while UpdatedDate stays null until set.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DORNEVIO.Entities
{
    public class AppointmentOptionalEntity
    {
        [Key]
        public int AppointmentOptionalId { get; set; }
        public int AppointmentId { get; set; }
        public string CancelationReason { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public DateTime? CreatedDate { get; set; } = DateTime.Now;
    }
}
