/*
 * Table row describing the visit for an appointment: service start and end as text, place and type
 * of service, and the encounter type and notes. None of its properties gets a default.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DORNEVIO.Entities
{
    public class AppointmentVisitEntity
    {
        [Key]
        public int Id { get; set; }
        public int AppointmentId { get; set; }
        public string ServiceStartDate { get; set; }
        public string ServiceEndDate { get; set; }
        public string PlaceOfService { get; set; }
        public string TypeOfService { get; set; }
        public string EncounterType { get; set; }
        public string EncounterNotes { get; set; }
    }
}
