/*
 * Stores one set of vital readings for a patient, with CreatedDate set at construction.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class PatientVitalsEntity
    {
        [Key]
        public int Id { get; set; }
        public int PatientId { get; set; }
        public string? BP { get; set; }
        public string? Height { get; set; }
        /// <summary>
        /// BP is text while BPValue is an integer and BMI a decimal; nothing here derives one from
        /// another.
        /// </summary>
        public int? BPValue { get; set; }
        public decimal? BMI { get; set; }
        public string? Weight { get; set; }
        public string? Temperature { get; set; }
        public string? Respiratory { get; set; }
        public string? Pulse { get; set; }
        public string? Sugar { get; set; }
        public DateTime? CreatedDate { get; set; } = DateTime.Now;
    }
}
