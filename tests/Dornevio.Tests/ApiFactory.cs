using DORNEVIO.Entities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using System.Net.Http.Json;
using System.Text.Json;

namespace Dornevio.Tests
{
    // The real program in the Local environment (SQL Server stand-in) on a SQLite file of its own.
    public class ApiFactory : WebApplicationFactory<Program>
    {
        public const string AdminEmail = "PqUSD4zq0yiTiNxsxsoizWMp+7Ne9jFBnMTq3ci8Ubs="; // admin@dornevio.example, encrypted as callers send it
        public const string AdminPassword = "Admin@123";

        public ApiFactory()
        {
            Environment.SetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", "Local");
            Environment.SetEnvironmentVariable("ConnectionStrings__IdentityConnection",
                "Data Source=" + Path.Combine(Path.GetTempPath(), "dornevio-tests-" + Guid.NewGuid().ToString("N") + ".db"));
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseEnvironment("Local");
        }

        // the app's own DbContext on the tests' file, for rows that no job of the API writes
        public DornevioDbContext Db()
        {
            _ = Server;
            return new DornevioDbContext();
        }

        public async Task<JsonElement> Post(string path, object body, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "api/" + path) { Content = JsonContent.Create(body) };
            if (token != null)
                request.Headers.TryAddWithoutValidation("Authorization", token);
            var response = await CreateClient().SendAsync(request);
            response.EnsureSuccessStatusCode();
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        public async Task<JsonElement> Login(string email, string mobile, string password)
        {
            return await Post("Authentication/Login", new { Email = email, Mobile = mobile, Password = password });
        }

        public async Task<string> AdminToken()
        {
            return "Bearer " + (await Login(AdminEmail, "", AdminPassword)).GetProperty("data").GetProperty("Token").GetString();
        }
    }

    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFactory>
    {
    }
}
