/*
 * Table row linking one clinician to one appointment; several rows give an appointment several
 * clinicians.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class AppointmentResourcesEntity
    {
        [Key]
        public int Id { get; set; }
        public int AppointmentId { get; set; }
        public int ClinicianId { get; set; }
    }
}
