/*
 * Request shape with four optional ids, for role, user, appointment and driver; any of them may be
 * null.
 */
namespace DORNEVIO.Entities
{
    public class IdClass
    {
        public int? RoleId { get; set; }
        public int? UserId { get; set; }
        public int? AppointmentId { get; set; }
        public int? DriverId { get; set; }
    }
}
