// Stand-in for Zoho (the accounts.zoho.com OAuth token endpoint and the Zoho Books v3 API), not Zoho: it issues access
// tokens, refuses Books calls without one it issued, keeps the contacts, items, invoices and payments it is sent and
// answers with them plus the ids it generates.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace ExternalServices
{
    public class ZohoStandIn(StandIn standIn)
    {
        /// <summary>
        /// Issued tokens are kept for the life of the process, so they never expire here despite
        /// the expires_in of 3600, unlike Zoho, whose access tokens lapse after an hour.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> accessTokens = new();
        private readonly ConcurrentDictionary<string, JsonObject> contacts = new(), items = new(), invoices = new(), payments = new();
        private readonly string[] paymentModes = { "Cash", "Check", "Credit Card", "Bank Transfer", "Bank Remittance" };
        private long lastId = 4800000000000000000;

        private string NewId() => Interlocked.Increment(ref lastId).ToString();

        public void Map(WebApplication app)
        {
            app.MapPost("/oauth/v2/token", Token);
            var books = app.MapGroup("/books/v3");
            books.MapPost("/contacts", (HttpContext context) => Create(context, contacts, "contact", "The contact has been added."));
            books.MapPut("/contacts/{id}", (HttpContext context, string id) => Update(context, contacts, "contact", id, "Contact information has been saved."));
            books.MapGet("/contacts/{id}", (HttpContext context, string id) => Read(context, contacts, "contact", id));
            books.MapPost("/items", (HttpContext context) => Create(context, items, "item", "The item has been added."));
            books.MapPut("/items/{id}", (HttpContext context, string id) => Update(context, items, "item", id, "Item information has been saved."));
            books.MapPost("/invoices", (HttpContext context) => Create(context, invoices, "invoice", "The invoice has been created."));
            books.MapPost("/invoices/{id}/status/draft", DraftInvoice);
            books.MapPost("/customerpayments", (HttpContext context) => Create(context, payments, "payment", "The payment has been created."));
            books.MapGet("/customerpayments/editpage/fromcontacts", PaymentModes);
        }

        private async Task Token(HttpContext context)
        {
            var form = await context.Request.ReadFormAsync();
            var received = form.ToDictionary(x => x.Key, x => x.Value.ToString());
            string grant = form["grant_type"];
            string grantValue = grant == "refresh_token" ? form["refresh_token"] : grant == "authorization_code" ? form["code"] : "";
            // Only checks that the fields are present: any client id, secret, code or refresh
            // token gets a token here, unlike Zoho, which checks them against its registered
            // clients.
            if (string.IsNullOrEmpty(form["client_id"]) || string.IsNullOrEmpty(form["client_secret"]) || string.IsNullOrEmpty(grantValue))
            {
                await standIn.Answer(context, "zoho", received, 200, new JsonObject { ["error"] = "invalid_client" });
                return;
            }

            string accessToken = "1000." + Guid.NewGuid().ToString("N");
            accessTokens[accessToken] = true;
            await standIn.Answer(context, "zoho", received, 200, new JsonObject
            {
                ["access_token"] = accessToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = 3600
            });
        }

        // the body of a Books call, refused (401 answered) when its access token is not one this stand-in issued
        private async Task<(JsonObject body, bool refused)> Authorized(HttpContext context)
        {
            string text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            JsonObject body = text == "" ? new JsonObject() : JsonNode.Parse(text).AsObject();
            // The organization_id query parameter is never checked here, whereas Zoho Books
            // expects one on each call.
            string token = context.Request.Headers.Authorization.ToString().Split(' ').Last();
            if (accessTokens.ContainsKey(token))
                return (body, false);
            await standIn.Answer(context, "zoho", body, 401, new JsonObject { ["code"] = 57, ["message"] = "You are not authorized to perform this operation" });
            return (body, true);
        }

        private async Task Create(HttpContext context, ConcurrentDictionary<string, JsonObject> store, string kind, string message)
        {
            var (body, refused) = await Authorized(context);
            if (refused)
                return;
            // Any body is stored as sent, with no check of required fields such as a contact's
            // name, unlike Zoho Books, which rejects incomplete records.
            JsonObject created = body.DeepClone().AsObject();
            created[kind + "_id"] = NewId();
            if (kind == "invoice")
                created["invoice_number"] = "INV-" + (store.Count + 1).ToString("D6");
            store[created[kind + "_id"].ToString()] = created;
            await standIn.Answer(context, "zoho", body, 201, new JsonObject { ["code"] = 0, ["message"] = message, [kind] = created.DeepClone() });
        }

        private async Task Update(HttpContext context, ConcurrentDictionary<string, JsonObject> store, string kind, string id, string message)
        {
            var (body, refused) = await Authorized(context);
            if (refused)
                return;
            JsonObject stored = await Find(context, body, store, kind, id);
            if (stored == null)
                return;
            foreach (var field in body)
                stored[field.Key] = field.Value?.DeepClone();
            stored[kind + "_id"] = id;
            await standIn.Answer(context, "zoho", body, 200, new JsonObject { ["code"] = 0, ["message"] = message, [kind] = stored.DeepClone() });
        }

        private async Task Read(HttpContext context, ConcurrentDictionary<string, JsonObject> store, string kind, string id)
        {
            var (body, refused) = await Authorized(context);
            if (refused)
                return;
            JsonObject stored = await Find(context, body, store, kind, id);
            if (stored == null)
                return;
            await standIn.Answer(context, "zoho", body, 200, new JsonObject { ["code"] = 0, ["message"] = "success", [kind] = stored.DeepClone() });
        }

        private async Task DraftInvoice(HttpContext context, string id)
        {
            var (body, refused) = await Authorized(context);
            if (refused)
                return;
            JsonObject invoice = await Find(context, body, invoices, "invoice", id);
            if (invoice == null)
                return;
            invoice["status"] = "draft";
            await standIn.Answer(context, "zoho", body, 200, new JsonObject { ["code"] = 0, ["message"] = "Status of invoice changed to draft." });
        }

        private async Task PaymentModes(HttpContext context)
        {
            var (body, refused) = await Authorized(context);
            if (refused)
                return;
            if (await Find(context, body, contacts, "contact", context.Request.Query["contact_id"]) == null)
                return;
            var modes = new JsonArray();
            for (int i = 0; i < paymentModes.Length; i++)
                modes.Add(new JsonObject { ["payment_mode_id"] = (i + 1).ToString(), ["name"] = paymentModes[i], ["is_default"] = i == 0 });
            await standIn.Answer(context, "zoho", body, 200, new JsonObject { ["code"] = 0, ["message"] = "success", ["payment_modes"] = modes });
        }

        // the stored object, or null once 404 is answered
        private async Task<JsonObject> Find(HttpContext context, JsonObject body, ConcurrentDictionary<string, JsonObject> store, string kind, string id)
        {
            if (store.TryGetValue(id, out JsonObject stored))
                return stored;
            await standIn.Answer(context, "zoho", body, 404, new JsonObject { ["code"] = 1002, ["message"] = kind + " does not exist." });
            return null;
        }
    }
}
