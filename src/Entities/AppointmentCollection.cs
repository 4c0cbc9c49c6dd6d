/*
 * Bundles one appointment id with a list of allergy rows.
 */
namespace DORNEVIO.Entities
{
    public class AppointmentCollection
    {
        public int appointmentId { get; set; }
        public List<AppointmentAllergiesEntity> Allergies { get; set; }
    }
}
