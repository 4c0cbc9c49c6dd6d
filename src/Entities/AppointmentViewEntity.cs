/*
 * Keyless display row for an appointment, with date and time as text, cost and paid amount,
 * physician, speciality, service and patient names, feedback, transaction id and comments. Every
 * id is nullable, so rows with missing references still load.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class AppointmentViewEntity
    {
        public int? AppointmentId { get; set; }
        public int? HospitalId { get; set; }
        public int? SpecialityId { get; set; }
        public string SpecialityName { get; set; }
        public string AppointmentDate { get; set; }
        public string AppointmentTime { get; set; }
        public decimal? AppointmentCost { get; set; }
        public string PhysicianName { get; set; }
        public string ServiceName { get; set; }
        public string AppointmentFeedBack { get; set; }
        public string TransactionId { get; set; }
        public string Comments { get; set; }
        public string PatientName { get; set; }
        public decimal? PaidAmount { get; set; }
    }
}
