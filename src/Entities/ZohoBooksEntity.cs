/*
 * Zoho Books credentials row keyed by AuthId: grant type, client id and secret, refresh and access
 * tokens, the token's valid time and an organization id.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class ZohoBooksEntity
    {
        [Key]
        public int AuthId { get; set; }
        public string GrantType { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
        public DateTime? TokenValidTime { get; set; }
        public string OrganizationId { get; set; }
    }
}
