/*
 * Records a relative of a patient with name, mobile and email; both dates default to construction
 * time, so UpdatedDate changes on later edits only if code sets it.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class PatientRelationEntity
    {
        [Key]
        public int PatientRelationId { get; set; }
        public int PatientId { get; set; }
        public string? RelativeName { get; set; }
        public string? Mobile { get; set; }
        public string? Email { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? CreatedDate { get; set; } = DateTime.Now;        
        public DateTime? UpdatedDate { get; set; } = DateTime.Now;
    }
}
