/*
 * Runs the account and token routes of the API end to end, on the ApiFactory instance that the
 * "api" collection shares. The routes covered are login by encrypted email or mobile, password
 * change, the LoginTest and LoginDecrypt routes, the encrypt and decrypt value routes, the reset
 * of a user's encrypted email and mobile, and the refusal of missing, malformed or expired tokens.
 * The API takes emails and mobiles only in encrypted form, so plain values first pass through the
 * GetEncryptedValue route in Encrypted. A driver made by NewDriverMobile learns his password only
 * from the WhatsApp message the fixture records, so the helper reads it back from there. Most
 * tests then log in, take the token from data.Token and send it on later posts.
 */
using DORNEVIO.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Dornevio.Tests
{
    /// <summary>
    /// Every class marked with this collection gets the same ApiFactory instance, so all of them
    /// share one database, and xUnit runs their tests one after another rather than in parallel.
    /// </summary>
    [Collection("api")]
    public class AccountTests(ApiFactory api)
    {
        /// <summary>
        /// Asks the running API for the ciphertext of a plain value, with no token.
        /// Uri.EscapeDataString keeps characters such as '@' and '+' intact in the query string.
        /// The raw response body is the ciphertext, and the tests use it exactly as the API stores
        /// and matches values.
        /// </summary>
        private async Task<string> Encrypted(string plainText)
        {
            return await api.CreateClient().GetStringAsync("api/Home/GetEncryptedValue?cipherText=" + Uri.EscapeDataString(plainText));
        }

        // a driver is a user who logs in with his mobile, with the password sent to him by WhatsApp
        private async Task<(string Mobile, string Password)> NewDriverMobile(string token, string name)
        {
            // Next's upper bound is exclusive, so the suffix runs from 1000000 to 9999998 and
            // gives a ten-digit number such as 5551234567. The random suffix keeps drivers from
            // different tests and runs apart in the shared database.
            string plainMobile = "555" + Random.Shared.Next(1000000, 9999999);
            // Driver/Save and Login both take the mobile encrypted, so the ciphertext is kept as
            // the login name and the plain number is kept only to find the WhatsApp message.
            string mobile = await Encrypted(plainMobile);
            // DrivingLicenceNumber is built from the name, so each caller passes a name of its
            // own.
            var saved = await api.Post("Driver/Save", new { DriverName = name, Mobile = mobile, DrivingLicenceNumber = "DL-" + name }, token);
            Assert.True(saved.GetProperty("status").GetBoolean());
            // WhatsappTo matches on the plain number, which the fixture prefixes with the country
            // code. Assert.Single requires exactly one message to that number, and the regex
            // captures the run of word characters after "password: ". The method returns the
            // encrypted mobile with that password, which is the driver's login pair.
            return (mobile, Regex.Match(Assert.Single(await api.WhatsappTo(plainMobile)), "password: (\\w+)").Groups[1].Value);
        }

        [Fact]
        public async Task A1_LogsInWithEmailOrMobileAndRefusesAWrongPassword()
        {
            // An empty mobile makes this a login by email alone; the password is sent in plain
            // text.
            var byEmail = await api.Login(ApiFactory.AdminEmail, "", ApiFactory.AdminPassword);
            Assert.True(byEmail.GetProperty("status").GetBoolean());
            // ReadJwtToken only parses the token without checking its signature, which is enough
            // to read the claims the API put in it.
            var claims = new JwtSecurityTokenHandler().ReadJwtToken(byEmail.GetProperty("data").GetProperty("Token").GetString()).Claims;
            // The administrator is user 1 and also holds role 1; later tests rely on this account
            // being seeded.
            Assert.Equal("1", claims.First(x => x.Type == "id").Value);
            Assert.Equal("1", claims.First(x => x.Type == "roleId").Value);
            // the token's lifetime: two months and 330 minutes
            Assert.True(TimeSpan.Parse(byEmail.GetProperty("data").GetProperty("Validaty").GetString()) > TimeSpan.FromDays(59));

            // This is the same administrator found by his encrypted mobile, with the email left
            // empty.
            var byMobile = await api.Login("", await Encrypted("5550100001"), ApiFactory.AdminPassword);
            Assert.True(byMobile.GetProperty("status").GetBoolean());

            // The password differs from AdminPassword only in its last digit, so the refusal comes
            // from the password check and not from an unknown user.
            var wrong = await api.Login(ApiFactory.AdminEmail, "", "Admin@1234");
            Assert.False(wrong.GetProperty("status").GetBoolean());
            // A refused login carries a JSON null in data rather than an empty object.
            Assert.Equal(JsonValueKind.Null, wrong.GetProperty("data").ValueKind);
        }

        [Fact]
        public async Task A2_ChangesThePasswordOnlyWithTheCurrentOne()
        {
            // The driver gets a generated password, and the driver's account is the one whose
            // password changes here, so the administrator's password stays as the other tests
            // expect.
            var (mobile, password) = await NewDriverMobile(await api.AdminToken(), "PasswordDriver");
            // A guessed common password fails, which shows the account really holds the generated
            // one.
            Assert.False((await api.Login("", mobile, "Test@123")).GetProperty("status").GetBoolean());
            // This token is sent without the "Bearer " prefix that AdminToken adds, and the API
            // accepts it in that form.
            string token = (await api.Login("", mobile, password)).GetProperty("data").GetProperty("Token").GetString();

            // A wrong CurrentPassword must be refused even though the token is valid.
            var refused = await api.Post("Authentication/UpdatePassword", new { CurrentPassword = "Wrong@123", NewPassword = "New@123" }, token);
            Assert.False(refused.GetProperty("status").GetBoolean());

            // After the change the new password logs in and the old one no longer does, which
            // shows the change replaced the password rather than adding a second one.
            var changed = await api.Post("Authentication/UpdatePassword", new { CurrentPassword = password, NewPassword = "New@123" }, token);
            Assert.True(changed.GetProperty("status").GetBoolean());
            Assert.True((await api.Login("", mobile, "New@123")).GetProperty("status").GetBoolean());
            Assert.False((await api.Login("", mobile, password)).GetProperty("status").GetBoolean());
        }

        [Fact]
        public async Task A4_LoginTestFindsTheUserAndLoginDecryptReadsTheHeader()
        {
            // LoginTest takes the encrypted email with a plain password and needs no token. It
            // answers with a boolean resCode and nests the user under data.data.patient.
            var test = await api.Post("Home/LoginTest", new { Email = ApiFactory.AdminEmail, Password = ApiFactory.AdminPassword });
            Assert.True(test.GetProperty("resCode").GetBoolean());
            Assert.Equal(1, test.GetProperty("data").GetProperty("data").GetProperty("patient").GetProperty("UserId").GetInt32());
            // The same email with a wrong password turns resCode false.
            Assert.False((await api.Post("Home/LoginTest", new { Email = ApiFactory.AdminEmail, Password = "Admin@1234" })).GetProperty("resCode").GetBoolean());

            // the header is an encrypted login token
            var decrypt = await api.Post("Home/LoginDecrypt", new { }, DORNEVIO.Helpers.CommonLogic.Encrypt((await api.AdminToken()).Replace("Bearer ", "")));
            Assert.True(decrypt.GetProperty("resCode").GetBoolean());
            // The encrypted admin email decrypts without error but is not a token, and the route
            // reports it as an expired token.
            Assert.True((await api.Post("Home/LoginDecrypt", new { }, ApiFactory.AdminEmail)).GetProperty("IstokenExpired").GetBoolean());
            // A header that is not base-64 at all makes resCode the string "Error" instead of a
            // boolean, and the message carries the base-64 parsing error.
            var malformed = await api.Post("Home/LoginDecrypt", new { }, "not base64!");
            Assert.Equal("Error", malformed.GetProperty("resCode").GetString());
            Assert.Contains("Base-64", malformed.GetProperty("resMessage").GetString());
        }

        [Fact]
        public async Task A5_EncryptsAsTheStoredValuesAndDecryptsBack()
        {
            // The encrypt route gives back exactly the stored AdminEmail constant. Encryption is
            // therefore deterministic: the same plain text always yields the same ciphertext, and
            // this is what lets encrypted values be looked up by equality.
            Assert.Equal(ApiFactory.AdminEmail, await Encrypted("admin@dornevio.example"));
            // Decryption needs a token; without one the body is JSON with IstokenExpired true,
            // read here as a raw string.
            var refused = await api.CreateClient().GetStringAsync("api/Home/GetDecryptedValue?cipherText=" + Uri.EscapeDataString(ApiFactory.AdminEmail));
            Assert.Contains("\"IstokenExpired\":true", refused);
            var client = api.CreateClient();
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", await api.AdminToken());
            // The ciphertext from the encrypt route goes back to the same plain mobile.
            string decrypted = await client.GetStringAsync("api/Home/GetDecryptedValue?cipherText=" + Uri.EscapeDataString(await Encrypted("5550100001")));
            Assert.Equal("5550100001", decrypted);
            // A well-formed base-64 value that the encrypt route did not produce is answered with
            // the plain text "keyError" instead of JSON.
            string wrongKey = await client.GetStringAsync("api/Home/GetDecryptedValue?cipherText=" + Uri.EscapeDataString("AAAAAAAAAAAAAAAAAAAAAA=="));
            Assert.Equal("keyError", wrongKey);
        }

        [Fact]
        public async Task A6_ResetsAUsersEmailAndMobileToTheTestValues()
        {
            string token = await api.AdminToken();
            await NewDriverMobile(token, "ResetDriver");
            // Driver/Save returns no id that the test uses, so the user is found in the driver
            // list by the name given to NewDriverMobile.
            int userId = (await api.Post("Driver/GetAll", new { }, token)).GetProperty("data").EnumerateArray()
                .First(x => x.GetProperty("DriverName").GetString() == "ResetDriver").GetProperty("UserId").GetInt32();

            // Without a token the reset is refused, and the check right after shows that it
            // changed nothing.
            Assert.False((await api.Post("Home/UpdateEncryptedData", new { Id = userId })).GetProperty("resCode").GetBoolean());
            // The email must differ before the reset; otherwise the equality checked after it
            // would prove nothing.
            using (var before = api.Db())
                Assert.NotEqual(await Encrypted("user@mail.example"), before.Users.Single(x => x.UserId == userId).Email);
            // With the administrator token the route overwrites the user's email and mobile with
            // fixed values.
            var reset = await api.Post("Home/UpdateEncryptedData", new { Id = userId }, token);
            Assert.True(reset.GetProperty("resCode").GetBoolean());
            // A new context reads the row as the API saved it; the comparison goes through
            // Encrypted because the row holds the ciphertexts.
            using var db = api.Db();
            var user = db.Users.Single(x => x.UserId == userId);
            Assert.Equal(await Encrypted("user@mail.example"), user.Email);
            Assert.Equal(await Encrypted("5550100000"), user.Mobile);
        }

        [Fact]
        public async Task AMissingMalformedOrExpiredTokenStopsTheJob()
        {
            // With no Authorization header the API still answers with a success status, since Post
            // would throw otherwise, and the refusal is given in message.
            var missing = await api.Post("Lab/Save", new { LabName = "No token lab" });
            Assert.Equal("Unauthorized access!", missing.GetProperty("message").GetString());

            // The value has three dot-separated parts but is not a valid JWT. This route reports
            // it through tokenExpired with a lowercase t, while other routes use IstokenExpired.
            var malformed = await api.Post("Lab/Save", new { LabName = "Malformed token lab" }, "Bearer abc.def.ghi");
            Assert.True(malformed.GetProperty("tokenExpired").GetBoolean());
            Assert.False(malformed.GetProperty("status").GetBoolean());

            // The test reads the program's own JwtSettings, so the forged token below matches the
            // real issuer, audience and signing key.
            var settings = DORNEVIO.Helpers.CommonLogic.GetConfiguration().GetSection("JwtSettings").Get<JwtSettings>();
            // The token is signed with HMAC-SHA256 over the ASCII bytes of the real key and
            // carries the admin's id and role claims. It was valid from two hours ago until one
            // hour ago, so its expiry is the only thing wrong with it.
            var expired = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(settings.ValidIssuer, settings.ValidAudience,
                [new Claim("id", "1"), new Claim("roleId", "1")], DateTime.UtcNow.AddHours(-2), DateTime.UtcNow.AddHours(-1),
                new SigningCredentials(new SymmetricSecurityKey(Encoding.ASCII.GetBytes(settings.IssuerSigningKey)), SecurityAlgorithms.HmacSha256)));
            // Because the token is refused, the admin's password is not changed to "x".
            var refused = await api.Post("Authentication/UpdatePassword", new { CurrentPassword = "Admin@123", NewPassword = "x" }, expired);
            Assert.True(refused.GetProperty("IstokenExpired").GetBoolean());
            Assert.Contains("expired", refused.GetProperty("message").GetString());
            // No lab named with "token lab" exists afterwards, so neither the missing nor the
            // malformed token let Lab/Save write a row.
            Assert.Equal(0, (await api.Post("Lab/GetAll", new { }, await api.AdminToken())).GetProperty("data").EnumerateArray().Count(x => x.GetProperty("LabName").GetString().Contains("token lab")));
        }
    }
}
