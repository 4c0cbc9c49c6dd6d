/*
 * Creates a Zoho Books invoice for one appointment, built from its service and patient rows, then
 * marks it as draft and stores the returned invoice id on the appointment. Authentication data
 * (access token, token time, organization id) is read from a locally stored row and refreshed
 * first when it is more than an hour old. Failures come back as a Ret with status false and a
 * message starting "Zoho error" instead of being thrown.
 */
using DORNEVIO.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace DORNEVIO.Models
{
    public class ZohoInvoices
    {
        /// <summary>
        /// The client, the local auth model and the database context are created with each instance
        /// and shared by every call on it.
        /// </summary>
        private ZohoBooksOAuthClient client = new ZohoBooksOAuthClient();
        private LocalZohoBookModel objZoho = new LocalZohoBookModel();
        private DornevioDbContext db = new DornevioDbContext();
        private readonly string _baseUrl = DORNEVIO.Helpers.CommonLogic.GetConfiguration()["Zoho:BaseUrl"];

        public async Task<Ret> SaveInvoice(AppointmentEntity appointment)
        {
            try
            {
                // The auth result is turned into JSON and then into a DataTable, so later steps
                // read its first row by column name.
                var ret = objZoho.GetZohoAuthentication();
                var json = JsonConvert.SerializeObject(ret.data);
                var dt = JsonConvert.DeserializeObject<DataTable>(json);


                #region Invoice Obj

                // A missing row leaves the variable null, so a later member access throws and the
                // catch returns it as an error.
                var service = db.Service.Where(x => x.ServiceId == appointment.ServiceId).SingleOrDefault();
                var patients = db.PatientDetails.Where(x => x.PatientId == appointment.PatientId).SingleOrDefault();
                var users = db.Users.Where(x => x.UserId == appointment.PatientId).SingleOrDefault();

                var invoice = new
                {
                    customer_id = patients.ZohoReferenceId,
                    payment_terms_label = "Due on Receipt",
                    payment_options = new
                    {
                        payment_gateways = JsonNode.Parse("[]".ToString())
                    },
                    zcrm_potential_id = patients.ZohoReferenceId,
                    documents = JsonNode.Parse("[]".ToString()),
                    date = DateTime.Now.Date.ToString("yyyy-MM-dd"),
                    due_date = DateTime.Now.Date.ToString("yyyy-MM-dd"),
                    notes = "Thanks for your business.",
                    terms = "",
                    is_cc_payment_retry = false,
                    line_items = new[]
                  {
                            new LineItems
                            {
                                // Only one line item is sent, priced at the service charge with
                                // quantity one and no discount.
                                item_order = 1,
                                item_id = service.ZohoServiceId,
                                rate = Convert.ToDouble(service.Charge),
                                name = service.ServiceName,
                                description = "",
                                quantity = "1.00",
                                discount = "0%",
                                tax_id = "",
                                project_id = "",
                                tags = new object[] { },
                                item_custom_fields = new object[] { },
                                unit = ""
                            }
                        },
                    is_cc_enabled_in_portal = false,
                    custom_fields = new object[]
                {
                    new
                    {
                        // The appointment id travels in this custom field so the invoice can be
                        // matched back to its appointment.
                        customfield_id = 1,
                        value = appointment.AppointmentId,
                        value_formatted = "4804379000000095012"
                    },
                    

                },
                    is_cc_forwarding_to_contact_hidden = true,
                    adjustment = 0,
                    io_id = "",
                    io_number = "",
                    io_s = "",
                    io_a = "",
                    attachment_name = "",
                    is_markup_invoice = "",
                    contact_person_ids = new object[] { },
                    contact_persons = new object[] { },
                    reference_number = "",
                    salesperson_name = ""

                };
                #endregion

                var requestBody = JsonConvert.SerializeObject(invoice);
                using var _httpClient = new HttpClient();
                var requestContent = new StringContent(requestBody, Encoding.UTF8, "application/json");
                // The token is treated as valid for one hour after TokenValidTime. For example, a
                // value of 10:00 expires at 11:00, so a call at 11:05 refreshes first.
                var tokenExpiresDate = Convert.ToDateTime(dt.Rows[0]["TokenValidTime"].ToString()).AddHours(1);
                if (tokenExpiresDate < DateTime.Now)
                {

                    // After a refresh the auth row is loaded again, so the organization id below
                    // comes from the updated data. The header uses the token returned by the
                    // refresh.
                    var resultZoho = await client.ZohoRefreshToken();
                    ret = objZoho.GetZohoAuthentication();
                    json = JsonConvert.SerializeObject(ret.data);
                    dt = JsonConvert.DeserializeObject<DataTable>(json);
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resultZoho.data);

                }
                else
                {
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", dt.Rows[0]["AccessToken"].ToString());

                }


                // The organization id goes in the query string, and the body is the serialized
                // invoice object.
                var response = await _httpClient.PostAsync($"{_baseUrl}invoices?organization_id={dt.Rows[0]["OrganizationId"].ToString()}", requestContent);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    // The id is read from the "invoice" object in the response body, and a missing
                    // key throws into the catch.
                    var invoice_content = JObject.Parse(responseContent)["invoice"];
                    var invoice_id = JsonNode.Parse(invoice_content.ToString())["invoice_id"].ToString();

                    var res = db.Appointments.Where(x => x.AppointmentId == appointment.AppointmentId).SingleOrDefault();

                    // The draft request reuses the same client and its bearer header.
                    var draftresult = await _httpClient.PostAsync($"{_baseUrl}invoices/{invoice_id}/status/draft?organization_id={dt.Rows[0]["OrganizationId"].ToString()}", null);

                    if (res.AppointmentId == appointment.AppointmentId)
                    {
                        // The invoice id is saved before the draft result is checked, so it is
                        // kept even when the draft step fails.
                        res.ZohoInvoiceId = invoice_id.ToString();
                        db.SaveChanges();
                    }
                    if (!draftresult.IsSuccessStatusCode)
                    {
                        // The draft failure is logged with the invoice id so it can be traced,
                        // because the invoice already exists in Zoho at this point.
                        Serilog.Log.Information("Zoho Books invoice " + invoice_id + " not set to draft: " + draftresult.StatusCode);
                        return new Ret { status = false, message = "Zoho error " + draftresult.StatusCode };
                    }

                    return new Ret();
                }
                else
                {
                    // The failed creation leaves the appointment row unchanged.
                    return new Ret { status = false, message = "Zoho error " + response.StatusCode };
                }
            }
            catch (Exception ex)
            {
                // Every exception in this method, from a null lookup to a network or parse error,
                // ends here as a failed Ret carrying the exception message.
                return new Ret { status = false, message = "Zoho error " + ex.Message };
            }

        }
    }
}
