/*
 * Keyless slot shape: start and end time strings with an optional appointment id.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class PhysicianSlots
    {
        public int? AppointmentId { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }
}
