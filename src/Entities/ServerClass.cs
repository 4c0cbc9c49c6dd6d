/*
 * Two request shapes: a server name with an email and a mobile that both default to null, and a
 * token paired with a password.
 */
namespace DORNEVIO.Entities
{
    public class ServerClass
    {
        public string ServerName { get; set; }
        public string Email { get; set; } = null;
        public string Mobile { get; set; } = null;
    }
    public class PasswordClass
    {
        public string Token { get; set; }
        public string Password { get; set; }

    }
}
