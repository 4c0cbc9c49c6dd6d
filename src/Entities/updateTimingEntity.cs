/*
 * Body for timing changes on an appointment: clinician id, in and out times, status, and start and
 * end times, all strings.
 */
namespace DORNEVIO.Entities
{
    public class updateTimingEntity
    {
        public int AppointmentId { get; set; }
        public int ClinicianId { get; set; }
        public string InTime { get; set; }
        public string OutTime { get; set; }
        public string Status { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
    }
}
