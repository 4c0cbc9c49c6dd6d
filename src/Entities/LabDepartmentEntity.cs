/*
 * Lab department row keyed by LabDeptId, with name, status, AddedBy and update date.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class LabDepartmentEntity
    {
        [Key]
        public int LabDeptId { get; set; }
        public string LabDeptName { get; set; }
        public string Status { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
