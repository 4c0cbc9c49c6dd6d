/*
 * Prescription row keyed by Id and linked to an appointment, with prescription, follow-up,
 * admission, description, doctor notes and lab test suggestion as free text.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class AppointmentPrescriptionEntity
    {
        [Key]
        public int Id { get; set; }
        public int AppointmentId { get; set; }
        public string Prescription { get; set; }
        public string FollowUpdate { get; set; }
        public string AdmissionRequired { get; set; }
        public string Description { get; set; }
        public string DoctorNotes { get; set; }
        public string LabTestSuggestion { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
