using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Dornevio.Tests
{
    // The real program in the Local environment (SQL Server stand-in) on a SQLite file of its own, its mail, WhatsApp,
    // translation and Zoho calls sent to the ExternalServices stand-in hosted here.
    public class ApiFactory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// Started in a field initializer, which runs before the constructor, so its URL and SMTP
        /// port exist when the environment variables are set. Port 0 lets the system pick free
        /// ports.
        /// </summary>
        public readonly ExternalServices.StandIn StandIn = ExternalServices.StandIn.Start(["--urls", "http://127.0.0.1:0", "--SmtpPort", "0"]);
        public const string AdminEmail = "PqUSD4zq0yiTiNxsxsoizWMp+7Ne9jFBnMTq3ci8Ubs="; // admin@dornevio.example, encrypted as callers send it
        public const string AdminPassword = "Admin@123";

        public ApiFactory()
        {
            // The program reads these when its host is built, on the first use of Server or
            // CreateClient, so they must be set before that. They apply to the whole process.
            Environment.SetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", "Local");
            // A new database file in the temp folder for each factory, so runs never share rows.
            // Nothing here deletes it.
            Environment.SetEnvironmentVariable("ConnectionStrings__IdentityConnection",
                "Data Source=" + Path.Combine(Path.GetTempPath(), "dornevio-tests-" + Guid.NewGuid().ToString("N") + ".db"));
            Environment.SetEnvironmentVariable("Zoho__TokenBaseUrl", StandIn.Url + "/oauth/v2/token");
            // Ends with a slash because the Zoho code appends its paths directly.
            Environment.SetEnvironmentVariable("Zoho__BaseUrl", StandIn.Url + "/books/v3/");
            Environment.SetEnvironmentVariable("Twilio__BaseUrl", StandIn.Url);
            Environment.SetEnvironmentVariable("Translation__Url", StandIn.Url + "/language/translate/v2");
            Environment.SetEnvironmentVariable("Mail__Port", StandIn.Smtp.Configuration.Port.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            StandIn.Stop().GetAwaiter().GetResult();
            base.Dispose(disposing);
        }

        // what the stand-in received: its requests (with its answers) and the mails
        public async Task<JsonElement> Received()
        {
            return JsonDocument.Parse(await new HttpClient().GetStringAsync(StandIn.Url + "/received")).RootElement;
        }

        // the program calls Zoho without waiting for the answer: reads again until done holds, 10 s at most
        public static async Task<T> Until<T>(Func<Task<T>> read, Func<T, bool> done)
        {
            T value = await read();
            // At most 100 reads after the first, 100 ms apart. If done never holds, the last value
            // is returned and the caller's assertion reports the failure.
            for (int i = 0; i < 100 && !done(value); i++)
            {
                await Task.Delay(100);
                value = await read();
            }
            return value;
        }

        // the mails that reached the stand-in for the address; the program sends most on a thread of their own, so this
        // waits until there are atLeast of them (10 s at most)
        public async Task<List<JsonElement>> MailsTo(string address, int atLeast = 0)
        {
            // Only the first To address counts, so a mail where the address is a later recipient
            // or in Cc is not found. With atLeast 0 the first read is returned as is.
            var received = await Until(Received, x => x.GetProperty("mails").EnumerateArray().Count(m => m.GetProperty("to")[0].GetString() == address) >= atLeast);
            return received.GetProperty("mails").EnumerateArray().Where(m => m.GetProperty("to")[0].GetString() == address).ToList();
        }

        // the texts of the WhatsApp messages that reached the Twilio stand-in for a mobile number as stored (no country code)
        public async Task<List<string>> WhatsappTo(string mobile)
        {
            return (await Received()).GetProperty("requests").EnumerateArray()
                .Where(x => x.GetProperty("service").GetString() == "twilio" && x.GetProperty("body").GetProperty("To").GetString() == "whatsapp:+966" + mobile)
                .Select(x => x.GetProperty("body").GetProperty("Body").GetString()).ToList();
        }

        // a value the program stores once an outside server has answered (it does not wait for that): reads it again, on a
        // DbContext disposed after each read, until done holds
        public Task<T> Stored<T>(Func<DornevioDbContext, T> read, Func<T, bool> done)
        {
            return Until(() =>
            {
                using var db = Db();
                return Task.FromResult(read(db));
            }, done);
        }

        // the Zoho contact id the program stores for a patient
        public Task<string> ZohoContactOf(int patientId)
        {
            // Waits until the contact id is set. Single throws on every read if the patient row is
            // missing.
            return Stored(db => db.PatientDetails.Single(x => x.PatientId == patientId).ZohoReferenceId, x => x != null);
        }

        /// <summary>
        /// The table holds a single row. The Zoho code treats the token as expired one hour after
        /// TokenValidTime, so a time more than an hour back makes its next call refresh.
        /// </summary>
        public void SetZohoAccessToken(string accessToken, DateTime tokenValidTime)
        {
            using var db = Db();
            var authentication = db.ZohoAuthentication.Single();
            authentication.AccessToken = accessToken;
            authentication.TokenValidTime = tokenValidTime;
            db.SaveChanges();
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Sets the environment on the host builder as well as through the environment
            // variable.
            builder.UseEnvironment("Local");
        }

        // the app's own DbContext on the tests' file, for rows that no job of the API writes
        public DornevioDbContext Db()
        {
            // Reading Server starts the program if it has not started yet, so its start-up has run
            // before this context opens the database.
            _ = Server;
            return new DornevioDbContext();
        }

        // a row of table as if another user (UserId 42) had added it; the AddedBy it holds once save has run
        public async Task<int?> AddedByAfter(string table, string key, int id, Func<Task> save)
        {
            // table, key and id go straight into the SQL text, so pass only table and column names
            // from the tests.
            using (var db = Db())
                db.Database.ExecuteSqlRaw("UPDATE " + table + " SET AddedBy = 42 WHERE " + key + " = " + id);
            await save();
            using (var db = Db())
                return db.Database.SqlQueryRaw<int?>("SELECT AddedBy AS Value FROM " + table + " WHERE " + key + " = " + id).AsEnumerable().Single();
        }

        public async Task<JsonElement> Post(string path, object body, string token = null)
        {
            // Content that is already built, such as a multipart form, is sent as it is; anything
            // else is sent as JSON.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/" + path) { Content = body as HttpContent ?? JsonContent.Create(body) };
            if (token != null)
                request.Headers.TryAddWithoutValidation("Authorization", token);
            var response = await CreateClient().SendAsync(request);
            // A non-success status throws. The refusals the tests check come back with a success
            // status and status false in the body.
            response.EnsureSuccessStatusCode();
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        // a multipart form with the fields and one small file, as the upload routes take it
        public async Task<JsonElement> Upload(string path, Dictionary<string, string> fields, string fileField, string fileName, string token)
        {
            var form = NoFile(fields);
            form.Add(new ByteArrayContent([1, 2, 3]), fileField, fileName);
            return await Post(path, form, token);
        }

        // an upload route's form without its file
        public static MultipartFormDataContent NoFile(Dictionary<string, string> fields)
        {
            var form = new MultipartFormDataContent();
            foreach (var field in fields)
                form.Add(new StringContent(field.Value), field.Key);
            return form;
        }

        // a file name the upload folder can't take (too long once the program prefixes its own)
        public static readonly string TooLongName = "scan." + new string('a', 250);

        public async Task<JsonElement> Login(string email, string mobile, string password)
        {
            return await Post("Authentication/Login", new { Email = email, Mobile = mobile, Password = password });
        }

        public async Task<string> AdminToken()
        {
            // Prefixed with "Bearer "; TokenOf returns the bare token.
            return "Bearer " + (await Login(AdminEmail, "", AdminPassword)).GetProperty("data").GetProperty("Token").GetString();
        }

        public static object NewPatientEntity(string name, string email, string mobile)
        {
            // NationalId is built from the mobile, so distinct mobiles give distinct ids.
            return new
            {
                UserId = 0, RoleId = 5, UserName = name, Email = CommonLogic.Encrypt(email), Mobile = CommonLogic.Encrypt(mobile), DOB = "1958-04-12",
                Gender = "Female", NationalId = "10" + mobile, City = "Riyadh", PatientAddress = new { Address = "12 Olaya St", City = "Riyadh" }
            };
        }

        // a patient registered by the administrator, with the password mailed to him
        public async Task<int> NewPatient(string token, string name, string email, string mobile)
        {
            var saved = await Post("Patient/PatientSave", NewPatientEntity(name, email, mobile), token);
            Assert.Equal("Patient saved successfully.", saved.GetProperty("message").GetString());
            return saved.GetProperty("data").GetProperty("UserId").GetInt32();
        }

        // a staff user (a clinician, role 3) of one portfolio, with the password mailed to her
        public async Task<int> NewClinician(string token, string name, string email, string mobile, int portfolioId = 0)
        {
            // A portfolioId of 0 means no portfolio.
            var portfolios = portfolioId == 0 ? new object[0] : [new { PortfolioId = portfolioId }];
            var saved = await Post("User/Save", new
            {
                UserId = 0, UserName = name, Email = CommonLogic.Encrypt(email), Mobile = CommonLogic.Encrypt(mobile), DOB = "1984-02-20", Gender = "Female", RoleId = 3,
                clinicianPortfolios = portfolios
            }, token);
            Assert.Equal("User saved successfully.", saved.GetProperty("message").GetString());
            using var db = Db();
            // Found by its encrypted email, which works because encryption gives the same value
            // each time.
            return db.Users.Single(x => x.Email == CommonLogic.Encrypt(email)).UserId;
        }

        public async Task<string> TokenOf(string email, string password)
        {
            // The email is encrypted as Login expects; the token comes back without "Bearer ".
            return (await Login(CommonLogic.Encrypt(email), "", password)).GetProperty("data").GetProperty("Token").GetString();
        }

        // the password a new account was given: its first mail says it
        public async Task<string> PasswordOf(string email)
        {
            // Waits for at least one mail to the address and reads the first.
            return Regex.Match((await MailsTo(email, 1))[0].GetProperty("body").GetString(), "password: (\\w+)").Groups[1].Value;
        }

        public async Task<string> TokenOf(string email)
        {
            return await TokenOf(email, await PasswordOf(email));
        }
    }

    /// <summary>
    /// xUnit creates one ApiFactory for the collection and disposes it when the collection's tests
    /// are done.
    /// </summary>
    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFactory>
    {
    }
}
