/*
 * Table row of vitals recorded for an appointment. Most readings are free text, but BPValue and
 * BMI are nullable integers, so a BMI such as 22.5 must become a whole number first.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DORNEVIO.Entities
{
    public class AppointmentVitalsEntity
    {
        [Key]
        public int Id { get; set; }
        public int AppointmentId { get; set; }
        public string BP { get; set; }
        public string Height { get; set; }
        public int? BPValue { get; set; }
        public int? BMI { get; set; }
        public string Weight { get; set; }
        public string Temperature { get; set; }
        public string Respiratory { get; set; }
        public string Pulse { get; set; }
    }
}
