// Stand-in for Twilio's REST API (api.twilio.com), not Twilio: it takes the Messages the program sends (WhatsApp
// included), keeps them and answers with the message resource, its sid generated here.
using System.Text.Json.Nodes;

namespace ExternalServices
{
    public class TwilioStandIn(StandIn standIn)
    {
        public void Map(WebApplication app)
        {
            // The post is accepted without checking the account sid or any credentials, unlike
            // Twilio, which answers 401 to missing or wrong credentials.
            app.MapPost("/2010-04-01/Accounts/{accountSid}/Messages.json", async (HttpContext context, string accountSid) =>
            {
                var form = await context.Request.ReadFormAsync();
                var received = form.ToDictionary(x => x.Key, x => x.Value.ToString());
                if (string.IsNullOrEmpty(form["To"]) || string.IsNullOrEmpty(form["From"]) || string.IsNullOrEmpty(form["Body"]))
                {
                    await standIn.Answer(context, "twilio", received, 400, new JsonObject
                    {
                        ["code"] = 21619,
                        ["message"] = "A text message body, a 'To' and a 'From' phone number are required.",
                        ["status"] = 400
                    });
                    return;
                }

                string sid = "SM" + Guid.NewGuid().ToString("N");
                // num_segments is always "1" here, whereas Twilio counts the segments of the body.
                await standIn.Answer(context, "twilio", received, 201, new JsonObject
                {
                    ["sid"] = sid,
                    ["account_sid"] = accountSid,
                    ["to"] = form["To"].ToString(),
                    ["from"] = form["From"].ToString(),
                    ["body"] = form["Body"].ToString(),
                    ["status"] = "queued",
                    ["direction"] = "outbound-api",
                    ["num_segments"] = "1",
                    ["api_version"] = "2010-04-01",
                    ["date_created"] = DateTime.UtcNow.ToString("r"),
                    ["uri"] = "/2010-04-01/Accounts/" + accountSid + "/Messages/" + sid + ".json"
                });
            });
        }
    }
}
