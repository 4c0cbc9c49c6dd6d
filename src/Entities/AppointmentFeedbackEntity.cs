/*
 * Holds feedback for one appointment as a single JSON string.
 */
namespace DORNEVIO.Entities
{
    public class AppointmentFeedbackEntity
    {
        public int Id { get; set; }
        public int AppointmentId { get; set; }
        public string JsonContent { get; set; }
    }
}
