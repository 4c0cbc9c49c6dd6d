/*
 * Keyless shape that pairs an appointment's time window, driver, status and extra charges with the
 * ids of its assigned clinicians, held as a nested list.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class AppointmentResourceInfo
    {
        public int AppointmentId { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int? DriverId { get; set; }
        public string Status { get; set; }
        public decimal? AdditionalCharges { get; set; }
        public string AdditionalChargesReason { get; set; }
        public List<AppointmentResourcesList> Resources { get; set; }
    }
}
