/*
 * Request holding the current password and the new one to set.
 */
namespace DORNEVIO.Entities
{
    public class UpdatePasswordEntity
    {
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
