/*
 * Request shape with a key string and an appointment id.
 */
namespace DORNEVIO.Entities
{
    public class FetchAppointmentCollection
    {
        public string key { get; set; }
        public int appointmentId { get; set; }
    }
}
