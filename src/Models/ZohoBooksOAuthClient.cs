/*
 * Exchanges OAuth authorization codes and refresh tokens for access tokens, and uses those tokens
 * to create, update and fetch customer contacts in Zoho Books for patients. Every method first
 * loads the stored credential row through LocalZohoBookModel.GetZohoAuthentication, which supplies
 * client credentials, tokens, the token timestamp and the organization id. The three contact
 * methods follow one pattern: treat the stored token as expired an hour after its timestamp, call
 * ZohoRefreshToken if so, then send the request with a bearer header. New tokens are written back
 * through UpdateZohoToken, and CreateCustomer stores the returned contact id on the patient's
 * PatientDetails row. Every method rethrows failures as a plain Exception whose message is
 * prefixed with "Error: ".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

using RestSharp;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using DORNEVIO.Entities;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;
using DORNEVIO.Helpers;


namespace DORNEVIO.Models
{
    /// <summary>
    /// Each instance builds its own model helper and database context, so the context's change
    /// tracking lives as long as the client object.
    /// </summary>
    public class ZohoBooksOAuthClient
    {
        /// <summary>
        /// Read once per instance from configuration; both token requests post to this URL.
        /// </summary>
        private readonly string _tokenBaseUrl = DORNEVIO.Helpers.CommonLogic.GetConfiguration()["Zoho:TokenBaseUrl"];
        /// <summary>
        /// Contact paths are appended straight onto this value with no separator, so the configured
        /// value must end with a path separator for "contacts" to land as its own segment.
        /// </summary>
        private readonly string _baseUrl = DORNEVIO.Helpers.CommonLogic.GetConfiguration()["Zoho:BaseUrl"];
        LocalZohoBookModel objZoho = new LocalZohoBookModel();
        DornevioDbContext db = new DornevioDbContext();


        /// <summary>
        /// Trades an authorization code for an access token and saves it. The credential row
        /// supplies the grant type, client id and secret; only the code comes from the caller.
        /// </summary>
        public async Task<Ret> GetAccessTokenAsync(string code)
        {
            try
            {
                // The stored credentials come back in ret.data; round-tripping them through JSON
                // into a DataTable lets the code read columns by name. Only the first row is used,
                // and an empty result makes Rows[0] throw, which the catch below rewraps.
                Ret ret = objZoho.GetZohoAuthentication();
                string json = JsonConvert.SerializeObject(ret.data);
                DataTable dt = JsonConvert.DeserializeObject<DataTable>(json);

                var requestContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("grant_type", dt.Rows[0]["GrantType"].ToString()),
                    new KeyValuePair<string, string>("client_id",  dt.Rows[0]["ClientID"].ToString()),
                    new KeyValuePair<string, string>("client_secret", dt.Rows[0]["ClientSecret"].ToString()),
                    new KeyValuePair<string, string>("code", code),
                    new KeyValuePair<string, string>("redirect_uri", "https://portal.example"),
                });

                using var _httpClient = new HttpClient();
                // Send the token request
                var response = await _httpClient.PostAsync(_tokenBaseUrl, requestContent);

                // A non-success status is thrown here and caught by the outer catch, so a 401
                // surfaces to callers as "Error: Error: Unauthorized".
                if (response.IsSuccessStatusCode)
                {

                    var responseContent = await response.Content.ReadAsStringAsync();

                    // Parse the response and extract the new tokens

                    var accessToken = JObject.Parse(responseContent)["access_token"];
                    // Passes an empty first argument, whereas the refresh path passes "Yes"; the
                    // stored token row is updated either way. If the response lacks access_token,
                    // the indexer yields null and ToString throws before anything is saved.
                    objZoho.UpdateZohoToken("", accessToken.ToString());
                    return new Ret (){ data = accessToken.ToString() };
                }
                else
                {
                    // Handle token request error
                    throw new Exception($"Error: {response.StatusCode}");
                }
              
            }
            catch (Exception ex)
            {
                throw new Exception("Error: " + ex.Message);
            }

        }
        /// <summary>
        /// Obtains a new access token from the stored refresh token with a fixed refresh_token
        /// grant. The three contact methods call this when their expiry check fails, and they use
        /// the returned data directly as the bearer token.
        /// </summary>
        public async Task<Ret> ZohoRefreshToken()
        {
            try
            {
                Ret ret = objZoho.GetZohoAuthentication();
                string json = JsonConvert.SerializeObject(ret.data);
                DataTable dt = JsonConvert.DeserializeObject<DataTable>(json);

                var requestContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("grant_type", "refresh_token"),
                    new KeyValuePair<string, string>("client_id",  dt.Rows[0]["ClientID"].ToString()),
                    new KeyValuePair<string, string>("client_secret", dt.Rows[0]["ClientSecret"].ToString()),
                    new KeyValuePair<string, string>("redirect_uri", "https://portal.example"),
                    new KeyValuePair<string, string>("refresh_token", dt.Rows[0]["RefreshToken"].ToString())
                });

                using var _httpClient = new HttpClient();
                // Send the token refresh request
                var response = await _httpClient.PostAsync(_tokenBaseUrl, requestContent);

                if (response.IsSuccessStatusCode)
                {

                    var responseContent = await response.Content.ReadAsStringAsync();

                    // Parse the response and extract the new tokens

                    var accessToken = JObject.Parse(responseContent)["access_token"];
                    // Saves the new token through the same update call as the code exchange,
                    // flagged with "Yes" instead of an empty string.
                    objZoho.UpdateZohoToken("Yes", accessToken.ToString());
                    return new Ret { data = accessToken.ToString() };
                }
                else
                {
                    // Handle token refresh error
                    throw new Exception($"Error: {response.StatusCode}");
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Error: " + ex.Message);
            }

        }
        /// <summary>
        /// Creates a remote customer contact from the patient's data, then records the returned
        /// contact id on the matching PatientDetails row. The request is built before the token
        /// check, so a refresh does not change the body.
        /// </summary>
        public async Task<Ret> CreateCustomer(PatientEntity patient)
        {
            
            try
            {
               Ret ret = objZoho.GetZohoAuthentication();
               string json = JsonConvert.SerializeObject(ret.data);
               DataTable dt = JsonConvert.DeserializeObject<DataTable>(json);

               // UserName fills both contact and company name, and the national id is sent as the
               // custom field value. Newtonsoft serializes this anonymous object with these exact
               // property names as JSON keys.
               var requestBody = new
               {
                 contact_name = patient.UserName ,
                 company_name = patient.UserName,
                 language_code = "en",
                 language_code_formatted = "English",
                 contact_type = "customer",
                 contact_type_formatted = "Customer",
                 status = "active",
                 customer_sub_type = "individual",
                 source = "user",
                 is_linked_with_zohocrm = false,
                 payment_terms = 0,
                 payment_terms_label = "Due on Receipt",
                 notes = "",
                 is_taxable = "",
                 currency_id = "SAR",
                 opening_balance_amount = 0,
                 outstanding_receivable_amount = 0,
                 twitter = 0,
                 unused_retainer_payments = 0,
                 facebook = 0,
                 outstanding_receivable_amount_fcy = 0,
                 outstanding_receivable_amount_bcy = 0,
                 payment_reminder_enabled = 0,
                 custom_fields = new { customfield_id =patient.NationalId },
                 contact_persons = new[]
                   {
                        new ContactPerson {
                            // The first contact person carries only empty strings and the channel
                            // flags; both persons are marked primary.
                            first_name = "",
                            last_name = "",
                            email = "",
                            salutation = "",
                            is_primary_contact = true,
                            communication_preference = new CommunicationPreference {
                                is_email_enabled = true,
                                is_whatsapp_enabled = true,
                            }
                      },
                        new ContactPerson {
                            first_name = "",
                            last_name = "",
                            email = (patient.Email != string.Empty && patient.Email != null) ?  CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(patient.Email)) : "",
                            phone = (patient.Mobile != string.Empty && patient.Mobile != null)?  CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(patient.Mobile)) : "",
                            is_primary_contact = true,
                            communication_preference = new CommunicationPreference {
                                is_email_enabled = true,
                                is_whatsapp_enabled = true,
                            }
                        }
                   },
            
                 contact_payment_methods = "disabled",
                 created_time = DateTime.Now,
                 last_modified_time = DateTime.Now,
                 is_client_review_asked = false,
                 can_show_customer_ob = false
               };

                var requestBodyJson = JsonConvert.SerializeObject(requestBody);

               using var _httpClient = new HttpClient();
               
               var requestContent = new StringContent(requestBodyJson, System.Text.Encoding.UTF8, "application/json");

               // The token counts as valid for one hour after TokenValidTime. For example, a
               // stored time of 10:00 gives an expiry of 11:00; at 11:05 the check is true and a
               // refresh runs, while at 10:59 the stored AccessToken is used. An unparseable
               // timestamp makes Convert.ToDateTime throw.
               var tokenExpiresDate = Convert.ToDateTime(dt.Rows[0]["TokenValidTime"].ToString()).AddHours(1);
               if (tokenExpiresDate < System.DateTime.Now)
               {
                  
                  var resultZoho = await ZohoRefreshToken();

                    // Reloads the credential row after the refresh so the organization id used in
                    // the URL comes from current data; the bearer value itself is taken from the
                    // refresh result, not from the reloaded row.
                    ret = objZoho.GetZohoAuthentication();
                    json = JsonConvert.SerializeObject(ret.data);
                    dt = JsonConvert.DeserializeObject<DataTable>(json);
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resultZoho.data);

               }
               else
               {
                   _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", dt.Rows[0]["AccessToken"].ToString());
               }

               // The organization id rides in the query string, so the final URL is the base URL
               // followed by "contacts?organization_id=" and the id.
               var response = await _httpClient.PostAsync(_baseUrl + "contacts?organization_id=" + dt.Rows[0]["OrganizationId"].ToString() , requestContent);

               
               if (response.IsSuccessStatusCode)
               {
                     var responseContent = await response.Content.ReadAsStringAsync();
                     // The "contact" object is turned back into text and reparsed with
                     // System.Text.Json to read contact_id; a missing contact or contact_id gives
                     // a null that throws on ToString, reported through the outer catch.
                     var contact = JObject.Parse(responseContent)["contact"];
                     JsonNode contact1 = JsonNode.Parse(contact.ToString());
                     string contact_id = contact1["contact_id"].ToString();



                    //Save the customer ReferenceNo
                    PatientDetails? res = db.PatientDetails.Where(x => x.PatientId == patient.UserId).SingleOrDefault();
                    // SingleOrDefault throws if more than one row shares the patient id. With no
                    // matching row, res is null, the comparison is false and the method returns an
                    // empty Ret, so the remote contact exists but its id is not saved locally.
                    if (res?.PatientId == patient.UserId)
                    {
                      res.ZohoReferenceId =contact_id.ToString();
                      db.SaveChanges();
                      // Only this branch returns status true; callers can tell a saved reference
                      // id from the empty Ret below by that flag.
                      return new Ret { status = true, message = "Password updated successfully."};
                    }

                
                    return new Ret();
               }
               else
               {
                    // Handle request error
                    throw new Exception($"Error: {response.StatusCode}");
               }

            }
            catch (Exception ex)
            {
                throw new Exception("Error: " + ex.Message);
            }

        }
        /// <summary>
        /// Sends the patient's current data to the existing remote contact named by
        /// patient.ZohoReferenceId. The body matches CreateCustomer's except that it adds
        /// contact_id and leaves out currency_id.
        /// </summary>
        public async Task<Ret> UpdateCustomer(PatientEntity patient)
        {

            try
            {
                Ret ret = objZoho.GetZohoAuthentication();
                string json = JsonConvert.SerializeObject(ret.data);
                DataTable dt = JsonConvert.DeserializeObject<DataTable>(json);

                var requestBody = new
                {
                    contact_id = patient.ZohoReferenceId,
                    contact_name = patient.UserName,
                    company_name = patient.UserName,
                    language_code = "en",
                    language_code_formatted = "English",
                    contact_type = "customer",
                    contact_type_formatted = "Customer",
                    status = "active",
                    customer_sub_type = "individual",
                    source = "user",
                    is_linked_with_zohocrm = false,
                    payment_terms = 0,
                    payment_terms_label = "Due on Receipt",
                    notes = "",
                    is_taxable = "",
                    opening_balance_amount = 0,
                    outstanding_receivable_amount = 0,
                    twitter = 0,
                    unused_retainer_payments = 0,
                    facebook = 0,
                    outstanding_receivable_amount_fcy = 0,
                    outstanding_receivable_amount_bcy = 0,
                    payment_reminder_enabled = 0,
                    custom_fields = new { customfield_id = patient.NationalId },
                    contact_persons = new[]
                    {
                        new ContactPerson {
                            first_name = "",
                            last_name = "",
                            email = "",
                            salutation = "",
                            is_primary_contact = true,
                            communication_preference = new CommunicationPreference {
                                is_email_enabled = true,
                                is_whatsapp_enabled = true,
                            }
                        },
                        new ContactPerson {
                            first_name = "",
                            last_name = "",
                            email = (patient.Email != string.Empty && patient.Email != null) ?  CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(patient.Email)) : "",
                            phone = (patient.Mobile != string.Empty && patient.Mobile != null)?  CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(patient.Mobile)) : "",
                            is_primary_contact = true,
                            communication_preference = new CommunicationPreference {
                                is_email_enabled = true,
                                is_whatsapp_enabled = true,
                            }
                        }
                    },

                    contact_payment_methods = "disabled",
                    created_time = DateTime.Now,
                    last_modified_time = DateTime.Now,
                    is_client_review_asked = false,
                    can_show_customer_ob = false
                };
               

                var requestBodyJson = JsonConvert.SerializeObject(requestBody);

                using var _httpClient = new HttpClient();
                var requestContent = new StringContent(requestBodyJson, System.Text.Encoding.UTF8, "application/json");
               
                // Same one-hour expiry rule and refresh handling as CreateCustomer.
                var tokenExpiresDate = Convert.ToDateTime(dt.Rows[0]["TokenValidTime"].ToString()).AddHours(1);
                if (tokenExpiresDate < System.DateTime.Now)
                {
                    var resultZoho = await ZohoRefreshToken();

                    ret = objZoho.GetZohoAuthentication();
                    json = JsonConvert.SerializeObject(ret.data);
                    dt = JsonConvert.DeserializeObject<DataTable>(json);
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resultZoho.data);

                }
                else
                {
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", dt.Rows[0]["AccessToken"].ToString());
                }

                // The contact id appears both in the path and in the body; a null or empty
                // ZohoReferenceId leaves "contacts/" followed directly by the query string.
                var response = await _httpClient.PutAsync(_baseUrl + "contacts/" +  patient.ZohoReferenceId + "?organization_id=" + dt.Rows[0]["OrganizationId"].ToString(), requestContent);


                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    // On success the response body is read and then ignored, and the caller gets a
                    // Ret with no fields set.
                    return new Ret();
                }
                else
                {
                    // Handle request error
                    throw new Exception($"Error: {response.StatusCode}");
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Error: " + ex.Message);
            }

        }

        /// <summary>
        /// Fetches one remote contact by its reference id and returns the raw HTTP response inside
        /// ret.data, without checking its status; callers must inspect the status code and read the
        /// body themselves.
        /// </summary>
        public async Task<Ret> GetZohoPatientDetails(string ZohoReferenceId)
        {
            Ret ret = new Ret();
            try
            {
                // The Ret returned at the end is this credential result, or the one reloaded after
                // a refresh, with data replaced by the response, so its status and message are
                // whatever GetZohoAuthentication set.
                ret = objZoho.GetZohoAuthentication();
                string json = JsonConvert.SerializeObject(ret.data);
                DataTable dt = JsonConvert.DeserializeObject<DataTable>(json);

                using var _httpClient = new HttpClient();

                var tokenExpiresDate = Convert.ToDateTime(dt.Rows[0]["TokenValidTime"].ToString()).AddHours(1);
                if (tokenExpiresDate < System.DateTime.Now)
                {
                    var resultZoho = await ZohoRefreshToken();

                    ret = objZoho.GetZohoAuthentication();
                    json = JsonConvert.SerializeObject(ret.data);
                    dt = JsonConvert.DeserializeObject<DataTable>(json);
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resultZoho.data);

                }
                else
                {
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", dt.Rows[0]["AccessToken"].ToString());
                }
                // GetAsync buffers the response body by default, so the body stays readable after
                // this method disposes the HttpClient on return.
                var response = await _httpClient.GetAsync(_baseUrl + "contacts/"+ ZohoReferenceId + "?organization_id=" + dt.Rows[0]["OrganizationId"].ToString());
               
                ret.data = response;
                return ret;
            }
            catch (Exception ex)
            {
                throw new Exception("Error: " + ex.Message);
            }

        }
    }

}
