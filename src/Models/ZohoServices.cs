/*
 * Pushes ServiceEntity records to the Zoho Books items API. Both methods read the stored Zoho
 * authentication data and reshape it into a DataTable whose first row supplies TokenValidTime,
 * AccessToken and OrganizationId. When the stored time plus one hour has passed, they refresh the
 * token, use the refreshed value as the bearer and reload the row. SaveServices POSTs a new item
 * and writes the returned item_id onto the matching local Service row. UpdateService PUTs to the
 * item named by the caller's ZohoServiceId. A failed HTTP status yields a Ret with status false;
 * otherwise the authentication Ret is returned.
 */
using DORNEVIO.Entities;
using JwtRegisteredClaimNames = Microsoft.IdentityModel.JsonWebTokens.JwtRegisteredClaimNames;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System.Data;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using DORNEVIO.JwtHelpers;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;

namespace DORNEVIO.Models
{
    public class ZohoServices
    {
        /// <summary>
        /// These three collaborators are created once per ZohoServices instance and shared by both
        /// methods, so the same database context tracks every save made through this instance.
        /// </summary>
        ZohoBooksOAuthClient client = new ZohoBooksOAuthClient();
        LocalZohoBookModel objZoho = new LocalZohoBookModel();
        DornevioDbContext db = new DornevioDbContext();

        public async Task<Ret> SaveServices(ServiceEntity service)
        {
            // This Ret is the value returned on success, so callers receive the authentication
            // data rather than the Zoho response.
            var ret = objZoho.GetZohoAuthentication();

            string json = JsonConvert.SerializeObject(ret.data);

            // Only row 0 is read afterwards; if the data holds no rows, the Rows[0] access below
            // throws.
            DataTable dt = JsonConvert.DeserializeObject<DataTable>(json);// to convert JSON string to DataTable

            // Only the name and rate come from the service. The remaining fields are sent empty,
            // except account_id "sales" and item_type "service".
            var requestBody = new
            {
                name = service.ServiceName,
                description = "",
                rate = service.Charge,
                tax_id = "",
                taxes = JsonNode.Parse($"[]"),
                purchase_account_id = "",
                item_tax_preferences = JsonNode.Parse($"[]"),
                tax_exemption_id = 0,
                product_type = "",
                unit = "",
                account_id = "sales",
                item_type = "service",
                sku = "",
                track_inventory_asset_account_id = "",
                purchase_description = "",
                hsn_or_sac = ""
            };

            var requestBodyJson = JsonConvert.SerializeObject(requestBody);

            using var _httpClient = new HttpClient();

            var requestContent = new StringContent(requestBodyJson, Encoding.UTF8, "application/json");

            // Convert.ToDateTime parses with the current culture. The token is treated as usable
            // for one hour after TokenValidTime: a value of 10:00 means refreshing starts once
            // local time passes 11:00.
            DateTime tokenExpiresDate = Convert.ToDateTime(dt.Rows[0]["TokenValidTime"].ToString()).AddHours(1);

            if (tokenExpiresDate < DateTime.Now)
            {
                // The refreshed token from resultZoho.data becomes the bearer. The table is
                // reloaded so that OrganizationId comes from the refreshed record.
                var resultZoho = await client.ZohoRefreshToken();
                ret = objZoho.GetZohoAuthentication();
                json = JsonConvert.SerializeObject(ret.data);

                dt = JsonConvert.DeserializeObject<DataTable>(json);// to convert JSON string to DataTable
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resultZoho.data);

            }
            else
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", dt.Rows[0]["AccessToken"].ToString());

            }

            // The URL is the configured base URL followed by "items?organization_id=" and the
            // organization id, so the base URL must end with a slash.
            var response = await _httpClient.PostAsync($"{_baseUrl}items?organization_id=" + dt.Rows[0]["OrganizationId"].ToString(), requestContent);

            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync();

                // The created item is extracted as text and parsed again to reach its item_id.
                string item = (JsonNode.Parse(responseContent)["item"].ToString());

                string item_id = (JsonNode.Parse(item)["item_id"].ToString());

                // If no local row matches, the Zoho item still exists and success is still
                // returned, but its id is not stored.
                ServiceEntity ServiceRes = db.Service.Where(x => x.ServiceId == service.ServiceId).FirstOrDefault();

                if (ServiceRes != null && ServiceRes.ServiceId == service.ServiceId)
                {
                    ServiceRes.ZohoServiceId = item_id.ToString();
                    db.SaveChanges();
                }
            }
            else
            {
                return new Ret { status = false, message = "Zoho error " + response.StatusCode };
            }

            return ret;

        }

        /// <summary>
        /// Follows the same token and request steps as SaveServices, but updates an existing Zoho
        /// item and changes nothing locally.
        /// </summary>
        public async Task<Ret> UpdateService(ServiceEntity service)
        {
            var ret = objZoho.GetZohoAuthentication();

            string json = JsonConvert.SerializeObject(ret.data);

            DataTable dt = JsonConvert.DeserializeObject<DataTable>(json);// to convert JSON string to DataTable

            var requestBody = new
            {
                name = service.ServiceName,
                description = "",
                rate = service.Charge,
                tax_id = "",
                taxes = JsonNode.Parse($"[]"),
                purchase_account_id = "",
                item_tax_preferences = JsonNode.Parse($"[]"),
                tax_exemption_id = 0,
                product_type = "",
                unit = "",
                account_id = "sales",
                item_type = "service",
                sku = "",
                track_inventory_asset_account_id = "",
                purchase_description = "",
                hsn_or_sac = ""
            };

            var requestBodyJson = JsonConvert.SerializeObject(requestBody);

            using var _httpClient = new HttpClient();

            var requestContent = new StringContent(requestBodyJson, Encoding.UTF8, "application/json");

            DateTime tokenExpiresDate = Convert.ToDateTime(dt.Rows[0]["TokenValidTime"].ToString()).AddHours(1);

            if (tokenExpiresDate < DateTime.Now)
            {
                var resultZoho = await client.ZohoRefreshToken();
                ret = objZoho.GetZohoAuthentication();
                json = JsonConvert.SerializeObject(ret.data);

                dt = JsonConvert.DeserializeObject<DataTable>(json);// to convert JSON string to DataTable
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resultZoho.data);

            }
            else
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", dt.Rows[0]["AccessToken"].ToString());

            }

            // The target item id comes from the caller's ServiceEntity, not from the database; an
            // empty ZohoServiceId yields the path "items/?organization_id=...".
            var response = await _httpClient.PutAsync(_baseUrl + "items/" + service.ZohoServiceId + "?organization_id=" +dt.Rows[0]["OrganizationId"].ToString(), requestContent);

            if (response.IsSuccessStatusCode)
            {
                // Only the status code decides success; the body is read but not inspected.
                var responseContent = await response.Content.ReadAsStringAsync();
            }
            else
            {
                return new Ret { status = false, message = "Zoho error " + response.StatusCode };
            }

            return ret;

        }

        /// <summary>
        /// Read from configuration key Zoho:BaseUrl when the instance is constructed. A missing key
        /// gives null, which concatenates as an empty string, leaving a relative URL.
        /// </summary>
        private readonly string _baseUrl = DORNEVIO.Helpers.CommonLogic.GetConfiguration()["Zoho:BaseUrl"];


    }
}
