// Stand-in for the outside servers DORNEVIO calls, for this machine and the tests: not Zoho, Twilio, a translation
// service or a mail server. One program on 127.0.0.1 serving the Zoho (ZohoStandIn.cs), Twilio (TwilioStandIn.cs) and
// translation (TranslationStandIn.cs) stand-ins and an SMTP server (netDumbster). It keeps what it received in memory
// and lists it at GET /received.
//   dotnet run --project stubs/ExternalServices -- --urls http://127.0.0.1:5090 --SmtpPort 2525
using MimeKit;
using netDumbster.smtp;
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json.Nodes;

namespace ExternalServices
{
    public record ReceivedRequest(string Service, string Method, string Path, object Body, int Status, JsonNode Answer);

    public class StandIn
    {
        public WebApplication App { get; private set; }
        public SimpleSmtpServer Smtp { get; private set; }
        public string Url => App.Urls.First();
        public readonly ConcurrentQueue<ReceivedRequest> Received = new();
        public readonly ConcurrentQueue<SmtpMessage> Mails = new();

        public static void Main(string[] args)
        {
            StandIn standIn = Start(args);
            Console.WriteLine("Stand-in on " + standIn.Url + ", SMTP on port " + standIn.Smtp.Configuration.Port);
            standIn.App.WaitForShutdown();
        }

        public static StandIn Start(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5090");
            int smtpPort = int.Parse(builder.Configuration["SmtpPort"] ?? "2525");
            var standIn = new StandIn { App = builder.Build() };
            var smtp = Configuration.Configure().WithAddress(IPAddress.Loopback);
            standIn.Smtp = (smtpPort == 0 ? smtp.WithRandomPort() : smtp.WithPort(smtpPort)).Build();
            standIn.Smtp.MessageReceived += (_, received) => standIn.Mails.Enqueue(received.Message);

            new ZohoStandIn(standIn).Map(standIn.App);
            new TwilioStandIn(standIn).Map(standIn.App);
            new TranslationStandIn(standIn).Map(standIn.App);
            standIn.App.MapGet("/received", () => new { requests = standIn.Received, mails = standIn.Mails.Select(Mail) });
            standIn.App.StartAsync().GetAwaiter().GetResult();
            return standIn;
        }

        // writes the answer and keeps the request with it
        public Task Answer(HttpContext context, string service, object body, int status, JsonNode answer)
        {
            Received.Enqueue(new ReceivedRequest(service, context.Request.Method, context.Request.Path + context.Request.QueryString, body, status, answer));
            return Results.Json(answer, statusCode: status).ExecuteAsync(context);
        }

        private static object Mail(SmtpMessage message)
        {
            // netDumbster keeps the lines as sent: a leading dot the client doubled (SMTP transparency) is undone here
            string data = message.Data.Replace("\r\n..", "\r\n.");
            MimeMessage mime = MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data)));
            return new
            {
                From = mime.From.ToString(),
                To = mime.To.Mailboxes.Select(x => x.Address),
                Cc = mime.Cc.Mailboxes.Select(x => x.Address),
                mime.Subject,
                Body = mime.HtmlBody ?? mime.TextBody,
                Attachments = mime.Attachments.Select(x => x.ContentDisposition?.FileName ?? x.ContentType.Name)
            };
        }

        public async Task Stop()
        {
            Smtp.Stop();
            await App.StopAsync();
        }
    }
}
