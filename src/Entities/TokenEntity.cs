/*
 * Token data: user id, name, email, mobile and role, a TimeSpan validity, the token string and a
 * Guid.
 */
namespace DORNEVIO.Entities
{
    public class TokenEntity
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string EmailId { get; set; }
        public string Mobile { get; set; }
        public int RoleId { get; set; }
        public TimeSpan Validaty { get; set; }
        public string Token { get; set; }
        public Guid GuidId { get; set; }
    }
}
