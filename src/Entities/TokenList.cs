/*
 * Holds id, role, email and user name as strings, plus a nullable token-expired flag.
 */
namespace DORNEVIO.Entities
{
    public class TokenList
    {
        public string? Id { get; set; }
        public string? RoleId { get; set; }
        public string? EmailId { get; set; }
        public string? UserName { get; set; }
        public bool? IsTokenExpired { get; set; }
    }
}
