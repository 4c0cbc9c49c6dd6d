/*
 * Lab row keyed by LabId, with name and location, tied to a department and a technician by
 * non-null ids, plus status and audit fields.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class LabEntity
    {
        [Key]
        public int LabId { get; set; }
        public string LabName { get; set; }
        public string Location { get; set; }
        public int LabDeptId { get; set; }
        public int LabTechnicianId { get; set; }
        public string Status { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
