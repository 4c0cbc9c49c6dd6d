// Stand-in for the translation endpoint (Google Cloud Translation v2, translation.googleapis.com), not a translation
// engine: it answers each text it is sent, marked with the target language it was asked for.
using System.Text.Json.Nodes;

namespace ExternalServices
{
    public class TranslationStandIn(StandIn standIn)
    {
        public void Map(WebApplication app)
        {
            app.MapPost("/language/translate/v2", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                var received = form.ToDictionary(x => x.Key, x => x.Value.ToString());
                string target = form["target"];
                if (string.IsNullOrEmpty(form["q"]) || string.IsNullOrEmpty(target))
                {
                    await standIn.Answer(context, "translation", received, 400, new JsonObject
                    {
                        ["error"] = new JsonObject { ["code"] = 400, ["message"] = "Required Text and Target language." }
                    });
                    return;
                }

                var translations = new JsonArray();
                foreach (string text in form["q"])
                    translations.Add(new JsonObject { ["translatedText"] = "[" + target + "] " + text });
                await standIn.Answer(context, "translation", received, 200, new JsonObject { ["data"] = new JsonObject { ["translations"] = translations } });
            });
        }
    }
}
