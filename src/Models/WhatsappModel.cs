/*
 * Sends one WhatsApp message through Twilio's REST client, with credentials, sender number,
 * country code and base URL taken from configuration. Every request the client makes passes
 * through TwilioBaseUrlHandler, which redirects it to the configured base URL.
 */
using DORNEVIO.Helpers;
using Twilio.Clients;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;

namespace DORNEVIO.Models
{
    public class WhatsappModel
    {
        // a WhatsApp message through Twilio, with the settings of section "Twilio"
        public static void SendToWhatsapp(string mobile, string message)
        {
            IConfigurationSection twilio = CommonLogic.GetConfiguration().GetSection("Twilio");
            // MessageResource.Create runs synchronously, so the request finishes before this
            // HttpClient is disposed at the end of the method.
            using var httpClient = new HttpClient(new TwilioBaseUrlHandler(twilio["BaseUrl"]));
            var client = new TwilioRestClient(twilio["AccountSid"], twilio["AuthToken"], httpClient: new Twilio.Http.SystemNetHttpClient(httpClient));
            // The country code is prefixed to the bare mobile number: "+1" and "5550100" give
            // "whatsapp:+15550100".
            MessageResource.Create(
                to: new PhoneNumber("whatsapp:" + twilio["CountryCode"] + mobile),
                from: new PhoneNumber("whatsapp:" + twilio["WhatsappNumber"]),
                body: message,
                client: client);
        }

        // sends the Twilio client's requests to the configured base URL
        private class TwilioBaseUrlHandler(string baseUrl) : DelegatingHandler(new HttpClientHandler())
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // PathAndQuery starts with a slash, so only the base URL's scheme, host and port
                // are kept, and any path of its own is replaced.
                request.RequestUri = new Uri(new Uri(baseUrl), request.RequestUri.PathAndQuery);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
