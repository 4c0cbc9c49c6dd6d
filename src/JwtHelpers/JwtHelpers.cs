/*
 * Issues signed JWTs for a TokenEntity. GenTokenkey uses the out overload of GetClaims, which
 * creates a fresh Guid and passes it to the other overload. That overload packs the account's id,
 * user name, email, mobile, role id and the Guid into claims. The token is signed with HMAC-SHA256
 * using the configured issuer key, issuer and audience. The result is a new TokenEntity carrying
 * the serialized token, its validity span, and the caller's user name and id.
 */
using DORNEVIO.Entities;
using JwtRegisteredClaimNames = Microsoft.IdentityModel.JsonWebTokens.JwtRegisteredClaimNames;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace DORNEVIO.JwtHelpers
{
    public static class JwtHelpers
    {
        public static IEnumerable<Claim> GetClaims(this TokenEntity userAccounts, Guid Id)
        {
            IEnumerable<Claim> claims = new Claim[] {
                new Claim("id", userAccounts.Id.ToString()),
                new Claim("userName", userAccounts.UserName),
                 new Claim("email", userAccounts.EmailId),
                     new Claim("Mobile", userAccounts.Mobile),
                              new Claim("roleId", userAccounts.RoleId.ToString()),
                                              new Claim("UserId", Id.ToString())
            };
            return claims;
        }

        /// <summary>
        /// Each call draws a new Guid, so every token carries a distinct UserId claim; the out
        /// value lets GenTokenkey store that same Guid in GuidId.
        /// </summary>
        public static IEnumerable<Claim> GetClaims(this TokenEntity userAccounts, out Guid Id)
        {
            Id = Guid.NewGuid();
            return GetClaims(userAccounts, Id);
        }

        public static TokenEntity GenTokenkey(TokenEntity model, JwtSettings jwtSettings)
        {
            try
            {
                TokenEntity tokenEntity = new TokenEntity();
                // A null model is rejected before any key or claims are built; the argument name
                // becomes the exception message.
                if (model == null) throw new ArgumentException(nameof(model));

                // Encoding.ASCII turns any non-ASCII character in the configured key into a '?'
                // byte before signing.
                var key = System.Text.Encoding.ASCII.GetBytes(jwtSettings.IssuerSigningKey);
                Guid UserId = Guid.Empty;
                // Expiry is two months plus 330 minutes (5.5 hours) past now in UTC; for example,
                // a token issued on a given day at 00:00 UTC expires two months later at 05:30
                // UTC.
                var expireTime = DateTime.UtcNow.AddMonths(2).AddMinutes(330);
                // The validity span is measured against a second UtcNow reading, so it is slightly
                // shorter than two months plus 330 minutes.
                tokenEntity.Validaty = expireTime - DateTime.UtcNow;
                JwtSecurityToken jwToken = new JwtSecurityToken(
                    issuer: jwtSettings.ValidIssuer,
                    audience: jwtSettings.ValidAudience,
                   claims: GetClaims(model, out UserId),
                    notBefore: new DateTimeOffset(DateTime.Now).DateTime,
                    expires: new DateTimeOffset(expireTime).DateTime,
                    signingCredentials: new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256)
                    );
                tokenEntity.Token = new JwtSecurityTokenHandler().WriteToken(jwToken);
                tokenEntity.UserName = model.UserName;
                tokenEntity.Id = model.Id;
                tokenEntity.GuidId = UserId;
                return tokenEntity;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
