/*
 * JWT settings as strings: signing key, valid issuer and valid audience.
 */
namespace DORNEVIO.Entities
{
    public class JwtSettings
    {
        public string IssuerSigningKey { get; set; }
        public string ValidIssuer { get; set; }
        public string ValidAudience { get; set; }
    }
}
