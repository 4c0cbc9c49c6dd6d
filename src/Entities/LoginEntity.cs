/*
 * Login request whose Email and Mobile default to empty strings rather than null.
 */
namespace DORNEVIO.Entities
{
    public class LoginEntity
    {
        public string Email { get; set; } = "";
        public string Mobile { get; set; } = "";
        public string Password { get; set; }
    }
}
