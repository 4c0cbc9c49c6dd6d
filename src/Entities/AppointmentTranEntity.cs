/*
 * Table row storing a JSON document for an appointment and who added it; both timestamps are
 * nullable and get no default.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class AppointmentTranEntity
    {
        [Key]
        public int Id { get; set; }
        public int AppointmentId { get; set; }
        public string JsonContent { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
