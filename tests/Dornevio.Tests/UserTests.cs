/*
 * Integration tests drive the user endpoints over HTTP through a shared api fixture, then check
 * the JSON replies, the mails and WhatsApp messages the fixture captured, and rows read back
 * through a new database context. Most tests first get an admin token and create a clinician with
 * NewClinician, then act on the returned id. Emails and mobiles go to the API through
 * CommonLogic.Encrypt, while names, dates and passwords travel as plain text. Each test uses its
 * own addresses and numbers, so data left by one test cannot clash with another's.
 */
using DORNEVIO.Helpers;

namespace Dornevio.Tests
{
    /// <summary>
    /// Under xUnit, classes in the same "api" collection do not run in parallel with each other.
    /// </summary>
    [Collection("api")]
    public class UserTests(ApiFactory api)
    {
        [Fact]
        public async Task U1_SavesAStaffUserWithCredentialsByMailAndWhatsapp()
        {
            string token = await api.AdminToken();
            int id = await api.NewClinician(token, "Rana Saleh", "rana.u1@example.org", "5553000101");

            // Assert.Single fails unless exactly one mail came back for the new address.
            var mail = Assert.Single(await api.MailsTo("rana.u1@example.org", 1));
            Assert.Equal("User Registration", mail.GetProperty("subject").GetString());
            // The pattern requires the generated password in the mail to be ten word characters
            // followed by a line break tag, so a change in its length or format fails here.
            Assert.Matches("password: \\w{10}<br />", mail.GetProperty("body").GetString());
            var whatsapp = await api.WhatsappTo("5553000101");
            // Two messages are expected: the first carries the password, checked below, and the
            // second opens with a greeting prefixed "[ar]".
            Assert.Equal(2, whatsapp.Count);
            Assert.StartsWith("[ar] Dear Rana Saleh", whatsapp[1]);
            Assert.NotNull(await api.TokenOf("rana.u1@example.org"));
            // The password stored for the address must follow "password:" in the first message,
            // tying the message to what was saved.
            Assert.Contains("password:" + await api.PasswordOf("rana.u1@example.org"), whatsapp[0]);
            // The login sends the encrypted email and an empty mobile, and must fail with
            // Test@123, so the account must not hold that password.
            Assert.False((await api.Login(CommonLogic.Encrypt("rana.u1@example.org"), "", "Test@123")).GetProperty("status").GetBoolean());

            // Sending the existing UserId updates the user rather than creating one; an empty
            // portfolio array goes along with RoleId 3.
            var updated = await api.Post("User/Save", new
            {
                UserId = id, UserName = "Rana S. Saleh", Email = CommonLogic.Encrypt("rana.u1@example.org"), Mobile = CommonLogic.Encrypt("5553000101"), RoleId = 3,
                clinicianPortfolios = new object[0]
            }, token);
            Assert.Equal("User updated successfully.", updated.GetProperty("message").GetString());
            // A new context reads the row straight from the database after the request has
            // finished.
            using var db = api.Db();
            Assert.Equal("Rana S. Saleh", db.Users.Single(x => x.UserId == id).UserName);
        }

        [Fact]
        public async Task U2_APatientRegistersHimselfAndLogsIn()
        {
            // The Zoho token is set to one that expired two hours ago, so the contact assertions
            // below run against a stale token.
            api.SetZohoAccessToken("expired-token", DateTime.Now.AddHours(-2));
            // RegisterPatient is called without any token.
            var registered = await api.Post("User/RegisterPatient", new
            {
                UserName = "Yusuf Karim", Email = CommonLogic.Encrypt("yusuf.u2@example.org"), Mobile = CommonLogic.Encrypt("5553000201"), DOB = "1975-07-30",
                Password = "Home@2026", NationalId = "1055667788", RoleId = 5
            });
            Assert.Equal("User Registered Successfully", registered.GetProperty("message").GetString());

            // Only the encrypted mobile and an empty email are given, so the mobile alone must
            // work as the login name.
            var login = await api.Login("", CommonLogic.Encrypt("5553000201"), "Home@2026");
            Assert.True(login.GetProperty("status").GetBoolean());
            int id = login.GetProperty("data").GetProperty("Id").GetInt32();
            Assert.Equal("Patient Portal Access", (await api.MailsTo("yusuf.u2@example.org", 1))[0].GetProperty("subject").GetString());
            // The one WhatsApp message must contain this literal, which lines up with the first
            // three letters of the name in upper case, then the birth year and month: Yusuf and
            // 1975-07 give YUS197507.
            Assert.Contains("YUS197507", Assert.Single(await api.WhatsappTo("5553000201")));
            string contactId = await api.ZohoContactOf(id);
            // Among the requests the fixture recorded, exactly one may have an answer holding a
            // contact with the contact id stored for the user, and its body must carry the
            // patient's name.
            var contact = (await api.Received()).GetProperty("requests").EnumerateArray()
                .Single(x => x.GetProperty("answer").TryGetProperty("contact", out var c) && c.GetProperty("contact_id").GetString() == contactId);
            Assert.Equal("Yusuf Karim", contact.GetProperty("body").GetProperty("contact_name").GetString());
            using var db = api.Db();
            // Registration must also leave a notification row of type "Patient Registration" for
            // the new user.
            Assert.Contains(db.Notifications, x => x.UserId == id && x.Type == "Patient Registration");
        }

        [Fact]
        public async Task U3_ReadsUsers()
        {
            string token = await api.AdminToken();
            await api.Post("Portfolio/Save", new { PortfolioName = "Palliative care" }, token);
            // The portfolio id is read back by name, since the reply from Save is not used.
            int portfolioId = api.Db().Portfolio.Single(x => x.PortfolioName == "Palliative care").PortfolioId;
            int id = await api.NewClinician(token, "Huda Rami", "huda.u3@example.org", "5553000301", portfolioId);

            var user = (await api.Post("User/GetById", new { Id = id }, token)).GetProperty("data");
            Assert.Equal(("Huda Rami", 3), (user.GetProperty("UserName").GetString(), user.GetProperty("RoleId").GetInt32()));
            // The reply must not expose any Password property.
            Assert.False(user.TryGetProperty("Password", out _));
            var all = (await api.Post("User/GetAll", new { }, token)).GetProperty("data");
            // GetAll returns two arrays: "a" must list the user by id, and "b" must pair the same
            // id with its portfolio name.
            Assert.Contains(all.GetProperty("a").EnumerateArray(), x => x.GetProperty("UserId").GetInt32() == id);
            Assert.Contains(all.GetProperty("b").EnumerateArray(), x => x.GetProperty("UserId").GetInt32() == id && x.GetProperty("PortfolioName").GetString() == "Palliative care");

            // 99999 serves as an id that no user has.
            var unknown = await api.Post("User/GetById", new { Id = 99999 }, token);
            Assert.Equal("No data found.", unknown.GetProperty("message").GetString());
        }

        [Fact]
        public async Task U4_AcceptsTheTerms()
        {
            string token = await api.AdminToken();
            int id = await api.NewClinician(token, "Faris Adel", "faris.u4@example.org", "5553000401");
            var accepted = await api.Post("User/UpdateTermsCondStatus", new { UserId = id, TermsCondStatus = "Accepted" }, token);
            Assert.Equal("You accepted terms and conditions", accepted.GetProperty("message").GetString());
            // The using block disposes the context before the next request.
            using (var db = api.Db())
                Assert.Equal("Accepted", db.Users.Single(x => x.UserId == id).TermsCondStatus);

            var unknown = await api.Post("User/UpdateTermsCondStatus", new { UserId = 99999, TermsCondStatus = "Accepted" }, token);
            Assert.False(unknown.GetProperty("status").GetBoolean());
        }

        [Fact]
        public async Task U5_ProfilePhotoAndProfile()
        {
            string token = await api.AdminToken();
            int id = await api.NewClinician(token, "Dana Khalil", "dana.u5@example.org", "5553000501");
            var photo = await api.Upload("User/AddProfilePhoto", new() { ["Id"] = id.ToString() }, "Image", "dana.png", token);
            // The stored name is built from the base name, "_User", the id and the extension:
            // dana.png for id 7 becomes dana_User7.png.
            Assert.Equal("dana_User" + id + ".png", photo.GetProperty("data").GetString());
            string path = (await api.Post("User/GetProfilePhoto", new { Id = id }, token)).GetProperty("data").GetString();
            // The path returned is absolute, under Uploads/User relative to the working directory,
            // and the file must exist there.
            Assert.Equal(Path.GetFullPath("Uploads/User/dana_User" + id + ".png"), path);
            Assert.True(File.Exists(path));
            // A .php file must be refused.
            var script = await api.Upload("User/AddProfilePhoto", new() { ["Id"] = id.ToString() }, "Image", "dana.php", token);
            Assert.False(script.GetProperty("status").GetBoolean());
            // a failed upload and a form without its file keep the photo
            Assert.False((await api.Upload("User/AddProfilePhoto", new() { ["Id"] = id.ToString() }, "Image", ApiFactory.TooLongName + ".png", token)).GetProperty("status").GetBoolean());
            // The reply is ignored; the Image check at the end shows the photo survived.
            await api.Post("User/AddProfilePhoto", ApiFactory.NoFile(new() { ["Id"] = id.ToString() }), token);

            var profile = await api.Post("User/UpdateUserProfile", new { UserId = id, UserName = "Dana K. Khalil", DOB = "1988-05-05", Gender = "Female" }, token);
            Assert.Equal("Profile updated successfully.", profile.GetProperty("message").GetString());
            using var db = api.Db();
            var user = db.Users.Single(x => x.UserId == id);
            // The profile update must change name and DOB while Image still names the first
            // upload.
            Assert.Equal(("Dana K. Khalil", "1988-05-05", "dana_User" + id + ".png"), (user.UserName, user.DOB, user.Image));
        }

        [Fact]
        public async Task U6_UploadsADocumentForWhatsapp()
        {
            // A GUID in the name keeps the file unique across runs, so File.Exists cannot pass on
            // a leftover from an earlier run.
            string name = "consent-" + Guid.NewGuid().ToString("N") + ".pdf";
            var uploaded = await api.Upload("User/UploadWhatsappDocs", new(), "Document", name, await api.AdminToken());
            var data = uploaded.GetProperty("data");
            Assert.Equal(name, data.GetProperty("name").GetString());
            Assert.True(File.Exists(Path.Combine(data.GetProperty("path").GetString(), name)));
            // An overly long name must be refused.
            Assert.False((await api.Upload("User/UploadWhatsappDocs", new(), "Document", "a" + ApiFactory.TooLongName, await api.AdminToken())).GetProperty("status").GetBoolean());
        }

        [Fact]
        public async Task U7_DeactivatesAndDeletesAUser()
        {
            string token = await api.AdminToken();
            int id = await api.NewClinician(token, "Tariq Zein", "tariq.u7@example.org", "5553000701");
            var inactive = await api.Post("User/UpdateUserStatus", new { Id = id, Status = "InActive" }, token);
            Assert.Equal("User status updated successfully.", inactive.GetProperty("message").GetString());
            using (var db = api.Db())
                Assert.Equal("InActive", db.Users.Single(x => x.UserId == id).Status);

            // UpdateStatus with only an Id deletes the user, unlike UpdateUserStatus above, and
            // afterwards GetAll's "a" array no longer lists the user.
            var deleted = await api.Post("User/UpdateStatus", new { Id = id }, token);
            Assert.Equal("User Deleted Successfully.", deleted.GetProperty("message").GetString());
            Assert.False((await api.Post("User/UpdateStatus", new { Id = 99999 }, token)).GetProperty("status").GetBoolean());
            var all = (await api.Post("User/GetAll", new { }, token)).GetProperty("data").GetProperty("a");
            Assert.DoesNotContain(all.EnumerateArray(), x => x.GetProperty("UserId").GetInt32() == id);
        }

        [Fact]
        public async Task U8_AClinicianSeesHisPortfolios()
        {
            string admin = await api.AdminToken();
            await api.Post("Portfolio/Save", new { PortfolioName = "Stroke rehabilitation", OrderBy = 2 }, admin);
            int portfolioId = api.Db().Portfolio.Single(x => x.PortfolioName == "Stroke rehabilitation").PortfolioId;
            await api.NewClinician(admin, "Maha Yasin", "maha.u8@example.org", "5553000801", portfolioId);

            // The clinician's own token must return exactly the one portfolio assigned at
            // creation, while the admin, who has none, gets an empty array.
            var portfolios = await api.Post("User/GetClinicianPortfolio", new { }, await api.TokenOf("maha.u8@example.org"));
            Assert.Equal("Stroke rehabilitation", Assert.Single(portfolios.GetProperty("data").EnumerateArray()).GetProperty("PortfolioName").GetString());
            Assert.Empty((await api.Post("User/GetClinicianPortfolio", new { }, admin)).GetProperty("data").EnumerateArray());
        }

        [Fact]
        public async Task TheUserModelRefusesADuplicateEmailOrMobile()
        {
            string token = await api.AdminToken();
            await api.NewClinician(token, "Samir Haj", "samir.dup@example.org", "5553001001");

            // UserId 0 asks for a new user, which must be refused because the email is taken.
            var sameEmail = await api.Post("User/Save", new { UserId = 0, UserName = "Samir Copy", Email = CommonLogic.Encrypt("samir.dup@example.org"), RoleId = 3, clinicianPortfolios = new object[0] }, token);
            Assert.Equal("User already exists with this email", sameEmail.GetProperty("message").GetString());
            // The mobile check goes through patient registration, with no token and no email.
            var sameMobile = await api.Post("User/RegisterPatient", new { UserName = "Samir Copy", Mobile = CommonLogic.Encrypt("5553001001"), DOB = "1980-01-01", Password = "Copy@123", RoleId = 5 });
            Assert.Equal("User already exist with this mobile.", sameMobile.GetProperty("message").GetString());

            using var db = api.Db();
            // Neither refused attempt may have left a row behind.
            Assert.DoesNotContain(db.Users, x => x.UserName == "Samir Copy");
        }
    }
}
