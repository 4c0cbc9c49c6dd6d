/*
 * Ambulance row keyed by AmbulanceId, with number, type, status, AddedBy and UpdatedDate.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class AmbulanceEntity
    {
        [Key]
        public int AmbulanceId { get; set; }
        public string AmbulanceNumber { get; set; }
        public string AmbulanceType { get; set; }
        public string Status { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
