/*
 * Body naming an appointment id and a cancellation reason.
 */
namespace DORNEVIO.Entities
{
    public class cancelation
    {
        public int AppointmentId { get; set; }
        public string CancelationReason { get; set; }
    }
}
