/*
 * Keyless appointment summary: id, optional patient id and name, start and end time strings, and
 * status.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class TodayAppointmentEntity
    {
        public int AppointmentId { get; set; }
        public int? PatientId { get; set; }
        public string PatientName { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Status { get; set; }
    }
}
