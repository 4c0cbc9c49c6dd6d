/*
 * Keeps one free-text note per row for a patient id, with the adding user; both timestamps default
 * to the moment the object is built.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class PatientNoteEntity
    {
        [Key]
        public int PatientNoteId { get; set; }        
        public int PatientId { get; set; }
        public string? PatientNote { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? CreatedDate { get; set; } = DateTime.Now;
        public DateTime? UpdatedDate { get; set; } = DateTime.Now;
    }
}
