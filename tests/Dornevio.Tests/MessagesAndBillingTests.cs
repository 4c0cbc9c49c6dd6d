/*
 * Tests the password reset mail and its token, the Arabic translation route and the calls to Zoho
 * Books. The reset test adds a user with an encrypted email, reads the link from the captured mail
 * and sets a new password with its token. The billing test sets the stored access token's state,
 * saves a service and a booking, and checks the requests recorded by api.Received. It also calls
 * the Zoho model classes directly for refusals, refreshes and the code exchange.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Dornevio.Tests
{
    [Collection("api")]
    public class MessagesAndBillingTests(ApiFactory api)
    {
        [Fact]
        public async Task A3_MailsASetPasswordLinkWhoseTokenSetsThePassword()
        {
            // Emails are stored and posted encrypted with CommonLogic.Encrypt, while MailsTo is
            // asked for the plain address.
            string email = CommonLogic.Encrypt("forgetful.nurse@dornevio.example");
            using (var db = api.Db())
            {
                db.Users.Add(new UserEntity { UserName = "Forgetful Nurse", Email = email, Password = CommonLogic.Encrypt("Old@123"), RoleId = 3 });
                db.SaveChanges();
            }

            var sent = await api.Post("Authentication/SendForgotPasswordMail", new { ServerName = "https://portal.example/set-password", Email = email });
            Assert.Equal("Mail sent successfully.", sent.GetProperty("message").GetString());
            var mail = Assert.Single(await api.MailsTo("forgetful.nurse@dornevio.example"));
            // The token is the text after token= up to the next <, and the link prefix comes from
            // the ServerName sent.
            string link = Regex.Match(mail.GetProperty("body").GetString(), "https://portal.example/set-password\\?token=([^<]+)").Groups[1].Value;

            // the set-password token is no login token
            Assert.False((await api.Post("Lab/GetAll", new { }, Uri.UnescapeDataString(link))).GetProperty("status").GetBoolean());
            // The token is URL-decoded before it is posted back, both here and for the login check
            // above.
            var set = await api.Post("Authentication/SetPassword", new { Token = Uri.UnescapeDataString(link), Password = "Fresh@123" });
            Assert.Equal("Password updated successfully.", set.GetProperty("message").GetString());
            Assert.True((await api.Login(email, "", "Fresh@123")).GetProperty("status").GetBoolean());
            // Only the new password logs in afterwards; the old one is refused.
            Assert.False((await api.Login(email, "", "Old@123")).GetProperty("status").GetBoolean());
        }

        [Fact]
        public async Task ForgottenPasswordRefusesAnUnknownAddressAndAForgedToken()
        {
            string unknown = CommonLogic.Encrypt("nobody@dornevio.example");
            var refused = await api.Post("Authentication/SendForgotPasswordMail", new { ServerName = "https://portal.example/set-password", Email = unknown });
            Assert.False(refused.GetProperty("status").GetBoolean());
            // No mail goes to an address that belongs to no user.
            Assert.Empty(await api.MailsTo("nobody@dornevio.example"));

            var forged = await api.Post("Authentication/SetPassword", new { Token = "abc.def.ghi", Password = "Taken@123" });
            Assert.False(forged.GetProperty("status").GetBoolean());
            // A login token with its Bearer prefix cut off is refused for setting a password, so
            // the admin password is unchanged and still logs in.
            var loginToken = await api.Post("Authentication/SetPassword", new { Token = (await api.AdminToken()).Replace("Bearer ", ""), Password = "Taken@123" });
            Assert.False(loginToken.GetProperty("status").GetBoolean());
            Assert.True((await api.Login(ApiFactory.AdminEmail, "", ApiFactory.AdminPassword)).GetProperty("status").GetBoolean());
        }

        [Fact]
        public async Task AP19_TranslatesATextToArabic()
        {
            var client = api.CreateClient();
            // Posted with no Authorization header, the answer is plain text with an [ar] prefix
            // before the text sent.
            var translated = await client.PostAsJsonAsync("api/Appointment/TranslationPlainTextToArabic", new { PlainText = "Your nurse arrives at ten" });
            Assert.Equal("[ar] Your nurse arrives at ten", await translated.Content.ReadAsStringAsync());

            // the translation endpoint refuses an empty text, and the route answers its error
            var empty = await client.PostAsJsonAsync("api/Appointment/TranslationPlainTextToArabic", new { PlainText = "" });
            // Only the presence of 400 in the message is checked.
            Assert.Contains("400", JsonDocument.Parse(await empty.Content.ReadAsStringAsync()).RootElement.GetProperty("message").GetString());
        }

        [Fact]
        public async Task AServiceStaysSavedWithoutItsZohoItemWhenZohoRefusesTheAccessToken()
        {
            // The token is set to revoked-token with the current time, and the item save that
            // follows is answered 401.
            api.SetZohoAccessToken("revoked-token", DateTime.Now);
            string token = await api.AdminToken();
            var saved = await api.Post("Service/Save", new { ServiceName = "Night watch", PortfolioId = 1, Charge = 300, IsPackage = 0 }, token);
            Assert.Equal("Service saved successfully.", saved.GetProperty("message").GetString());

            // Polls until an item request for Night watch has been answered 401.
            var received = await ApiFactory.Until(api.Received, x => x.GetProperty("requests").EnumerateArray()
                .Any(r => r.GetProperty("status").GetInt32() == 401 && r.GetProperty("body").GetProperty("name").GetString() == "Night watch"));
            Assert.Contains(received.GetProperty("requests").EnumerateArray(), r => r.GetProperty("status").GetInt32() == 401);
            using var db = api.Db();
            // After that refusal the service row keeps a null ZohoServiceId.
            Assert.Null(db.Service.Single(x => x.ServiceName == "Night watch").ZohoServiceId);

            // a refused item and an invoice for a missing service answer a failure, not the stored authentication
            Assert.False((bool?)(await new DORNEVIO.Models.ZohoServices().SaveServices(new ServiceEntity { ServiceName = "Night watch" })).status);
            Assert.False((bool?)(await new DORNEVIO.Models.ZohoServices().UpdateService(new ServiceEntity { ServiceName = "Night watch", ZohoServiceId = "1" })).status);
            Assert.False((bool?)(await new DORNEVIO.Models.ZohoInvoices().SaveInvoice(new AppointmentEntity { ServiceId = -1 })).status);

            // the contact lookup refreshes an expired token, and throws on bad token data
            api.SetZohoAccessToken("expired-token", DateTime.Now.AddHours(-2));
            // With the token expired two hours ago, the lookup of contact 1 refreshes it and
            // returns the HTTP response in data, here a 404.
            var details = await new DORNEVIO.Models.ZohoBooksOAuthClient().GetZohoPatientDetails("1");
            Assert.Equal(System.Net.HttpStatusCode.NotFound, ((HttpResponseMessage)details.data).StatusCode);
            var zoho = db.ZohoAuthentication.Single();
            // A null TokenValidTime is the bad token data that makes the next lookup throw, after
            // which an expired token is restored.
            zoho.TokenValidTime = null;
            db.SaveChanges();
            await Assert.ThrowsAsync<Exception>(() => new DORNEVIO.Models.ZohoBooksOAuthClient().GetZohoPatientDetails("1"));
            api.SetZohoAccessToken("expired-token", DateTime.Now.AddHours(-2));

            // the token exchange sends the authorization code handed in
            zoho.GrantType = "authorization_code";
            db.SaveChanges();
            // GrantType is authorization_code only for this exchange and goes back to
            // refresh_token for the calls that follow.
            await new DORNEVIO.Models.ZohoBooksOAuthClient().GetAccessTokenAsync("grant-code");
            zoho.GrantType = "refresh_token";
            db.SaveChanges();
            Assert.Contains((await api.Received()).GetProperty("requests").EnumerateArray(), r => r.GetProperty("path").GetString() == "/oauth/v2/token"
                && r.GetProperty("body").TryGetProperty("code", out var code) && code.GetString() == "grant-code");

            // the invoice of a booking is for the patient's Zoho contact
            int patientId = await api.NewPatient(token, "Patient zoho.rana", "zoho.rana@example.org", "5554900101");
            string contactId = await api.ZohoContactOf(patientId);
            // A Pay Later booking of the Night watch service answers the new appointment id in
            // data.
            var booked = await api.Post("Appointment/SaveAppointment", new { AppointmentId = 0, PatientId = patientId, ServiceId = db.Service.Single(x => x.ServiceName == "Night watch").ServiceId,
                PortfolioId = 1, PreferredDate = "2031-02-01", PreferredTime = "09:00", PaymentType = "Pay Later", TotalAppointmentCost = 300, Status = "WaitList" }, token);
            // The invoice request is found by its first custom field holding that appointment id,
            // and its customer_id must be the patient's contact id.
            var invoices = await ApiFactory.Until(api.Received, x => x.GetProperty("requests").EnumerateArray().Any(r => r.GetProperty("path").GetString().StartsWith("/books/v3/invoices?")
                && r.GetProperty("body").GetProperty("custom_fields")[0].GetProperty("value").GetInt32() == booked.GetProperty("data").GetInt32()));
            Assert.Contains(invoices.GetProperty("requests").EnumerateArray(), r => r.GetProperty("path").GetString().StartsWith("/books/v3/invoices?")
                && r.GetProperty("body").GetProperty("customer_id").ToString() == contactId);
        }
    }
}
