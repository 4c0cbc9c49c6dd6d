/*
 * Table row naming an endorsement file attached to an appointment, with a description, the adding
 * user and a creation time defaulting to construction time.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DORNEVIO.Entities
{
    public class EndorsementFileEntity
    {
        [Key]
        public int Id { get; set; }
        public int AppointmentId { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? CreatedDate { get; set; } = DateTime.Now;
    }
}
