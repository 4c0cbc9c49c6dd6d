/*
 * Checks the home lists, the audit log and chat through the API. It covers the country and
 * language lists, an audit row written straight to the database, and chat messages that are saved,
 * pushed to a SignalR hub client and read back as one conversation. Calls without a valid token
 * answer IstokenExpired true and null data.
 */
using DORNEVIO.Entities;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;

namespace Dornevio.Tests
{
    [Collection("api")]
    public class HomeAndChatTests(ApiFactory api)
    {
        [Fact]
        public async Task H1_CountriesAndLanguagesInNameOrder()
        {
            string token = await api.AdminToken();
            var countries = (await api.Post("Home/GetCountryList", new { }, token)).GetProperty("data").EnumerateArray().Select(x => x.GetProperty("CountryName").GetString());
            Assert.Contains("Saudi Arabia", countries);
            var languages = (await api.Post("Home/GetLanguageList", new { }, token)).GetProperty("data").EnumerateArray().Select(x => x.GetProperty("LanguageName").GetString()).ToList();
            Assert.Contains("Arabic", languages);
            // Order sorts with the default string comparer, so the language list must already come
            // back in that order.
            Assert.Equal(languages.Order(), languages);
        }

        [Fact]
        public async Task H3_ReadsTheAuditLogRowsThatAreThere()
        {
            using (var db = api.Db())
            {
                // The row is added directly so the route has one known log text to return.
                db.AuditLog.Add(new AuditLogEntity { Log = "Appointment 7 cancelled", ActionBy = "1", CreatedDate = DateTime.Now });
                db.SaveChanges();
            }
            var log = await api.Post("Home/GetAuditLog", new { }, await api.AdminToken());
            Assert.Contains(log.GetProperty("data").EnumerateArray(), x => x.GetProperty("Log").GetString() == "Appointment 7 cancelled");

            // A bearer value that is no token is refused with IstokenExpired true and a null data.
            var refused = await api.Post("Home/GetAuditLog", new { }, "Bearer not-a-token");
            Assert.True(refused.GetProperty("IstokenExpired").GetBoolean());
            Assert.Equal(System.Text.Json.JsonValueKind.Null, refused.GetProperty("data").ValueKind);
        }

        [Fact]
        public async Task CH1_AMessageIsSavedPushedToTheHubAndReadBack()
        {
            string token = await api.AdminToken();
            var hub = new HubConnectionBuilder()
                .WithUrl(new Uri(api.Server.BaseAddress, "chatHub"), options =>
                {
                    // The hub client reaches the in-memory server through its handler, and long
                    // polling runs over plain HTTP requests that this handler can serve.
                    options.HttpMessageHandlerFactory = _ => api.Server.CreateHandler();
                    options.Transports = HttpTransportType.LongPolling;
                })
                .Build();
            var pushed = new TaskCompletionSource<ChatEntity>();
            // TrySetResult keeps the first pushed message and ignores later pushes, so the second
            // save does not replace it.
            hub.On<ChatEntity>("ReceiveChat", chat => pushed.TrySetResult(chat));
            await hub.StartAsync();

            var refused = await api.Post("Chat/Save", new { SenderId = 31, ReceiverId = 32, Message = "Sent without a token" });
            Assert.True(refused.GetProperty("IstokenExpired").GetBoolean());
            await api.Post("Chat/Save", new { SenderId = 31, ReceiverId = 32, Message = "Are you on your way?" }, token);
            await api.Post("Chat/Save", new { SenderId = 32, ReceiverId = 31, Message = "Ten minutes away." }, token);
            // Waits at most ten seconds for the push; WaitAsync throws a TimeoutException if none
            // arrives.
            var received = await pushed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("Are you on your way?", received.Message);
            Assert.True(received.ChatId > 0);

            // Asked with sender and receiver swapped, GetChat still returns both messages in the
            // order they were sent.
            var conversation = (await api.Post("Chat/GetChat", new { SenderId = 32, ReceiverId = 31 }, token)).GetProperty("data").EnumerateArray()
                .Select(x => x.GetProperty("Message").GetString());
            Assert.Equal(["Are you on your way?", "Ten minutes away."], conversation);
            // The same request without a token answers null data.
            Assert.Equal(System.Text.Json.JsonValueKind.Null, (await api.Post("Chat/GetChat", new { SenderId = 32, ReceiverId = 31 })).GetProperty("data").ValueKind);
            await hub.DisposeAsync();
        }
    }
}
