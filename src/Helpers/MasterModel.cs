/*
 * Base class of the models. CheckToken checks a bearer JWT against the JwtSettings section and
 * turns its "id" and "roleId" claims into a JwtStatus. It returns that JwtStatus in the data of a
 * Ret, and callers pass it on to methods such as AmbulanceModel.Save. The other methods build the
 * fixed messages the models put in each Ret.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers.JWT;
using Microsoft.IdentityModel.Tokens;
using System.Collections;
using System.IdentityModel.Tokens.Jwt;
using System.Text;

namespace DORNEVIO.Helpers
{
    public class MasterModel
    {
        // purpose: what the audience of a token good for one job alone ends with (AuthenticationModel.SetPassword)
        public Ret CheckToken(string token, string purpose = "")
        {
            try
            {
                JwtSettings jwtSettings = CommonLogic.GetConfiguration().GetSection("JwtSettings").Get<JwtSettings>();
                // Signature, issuer, audience and lifetime are all checked, and a zero ClockSkew
                // refuses a token the moment its expiry passes, with no grace period.
                var validation = new TokenValidationParameters
                {
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(jwtSettings.IssuerSigningKey)),
                    ValidIssuer = jwtSettings.ValidIssuer,
                    ValidAudience = jwtSettings.ValidAudience + purpose,
                    ClockSkew = TimeSpan.Zero
                };
                // With MapInboundClaims off, claim types stay as written in the token, so
                // FindFirst("id") and FindFirst("roleId") find them by those short names.
                var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
                // An optional "Bearer " prefix is removed first, and a token lacking either claim
                // throws into the general catch below.
                var principal = handler.ValidateToken(token.Replace("Bearer ", ""), validation, out _);
                var jwtStatus = new JwtStatus
                {
                    UserId = Convert.ToInt32(principal.FindFirst("id").Value),
                    RoleId = Convert.ToInt32(principal.FindFirst("roleId").Value)
                };
                return new Ret { status = true, IstokenExpired = false, data = jwtStatus, message = "Token is valid." };
            }
            catch (SecurityTokenExpiredException)
            {
                return new Ret { status = false, IstokenExpired = true, message = "Token expired. Please login again." };
            }
            catch (Exception)
            {
                // Any failure other than expiry, such as a bad signature or a wrong audience, also
                // sets IstokenExpired, so callers handle it like an expired token.
                return new Ret { status = false, IstokenExpired = true, message = "Invalid token. Please login again." };
            }
        }

        public Ret CheckAceess(bool hasAccess)
        {
            return new Ret { status = hasAccess, message = hasAccess ? "Access granted." : "Access denied." };
        }

        public string SaveSuccessMessage(int id, string type)
        {
            // A zero id means a new record: SaveSuccessMessage(0, "Chat") gives "Chat saved
            // successfully.", and any other id gives "... updated successfully.".
            return id == 0 ? type + " saved successfully." : type + " updated successfully.";
        }

        public string FailedSaveMessage()
        {
            return "Failed to save data. Please try again later!!";
        }

        public string NoDataMessage()
        {
            return "No data found.";
        }

        public string FetchMessage(object res, string type)
        {
            // Null, or a sequence whose first MoveNext is false, counts as empty, so an empty list
            // or an empty string gives "No data found.".
            bool empty = res == null || (res is IEnumerable list && !list.GetEnumerator().MoveNext());
            return empty ? NoDataMessage() : type + " data loaded successfully.";
        }

        public string UpdateStatusMessage(string type)
        {
            return type + " status updated successfully.";
        }

        public string RecordExist(string type)
        {
            return type + " already exists.";
        }

        public string MailSentMessage()
        {
            return "Mail sent successfully.";
        }
    }
}
