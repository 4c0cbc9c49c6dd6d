/*
 * Allergy rows keyed by Id, each tied to an appointment by AppointmentId, with allergy and
 * reaction text.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class AppointmentAllergiesEntity
    {
        [Key]
        public int Id { get; set; }
        public int AppointmentId { get; set; }
        public string Allergy { get; set; }
        public string Reaction { get; set; }
    }
}
