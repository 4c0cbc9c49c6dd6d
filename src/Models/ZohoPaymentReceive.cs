/*
 * Posts a customer payment to Zoho Books against an appointment's invoice and reads the payment
 * modes offered for a contact. Both methods load the stored Zoho authentication row and treat its
 * access token as expired one hour after TokenValidTime. If it has expired they refresh it, reload
 * the row and send the refreshed token as the Bearer header. They then call an endpoint built from
 * the configured base URL and the row's OrganizationId. Failures, both refused responses and
 * exceptions, are logged and returned as a Ret with status false and a "Zoho error" message.
 */
using DORNEVIO.Entities;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace DORNEVIO.Models
{
    public class ZohoPaymentReceive
    {
        /// <summary>
        /// Each instance creates its own OAuth client, authentication model and database context,
        /// and both methods share them.
        /// </summary>
        private ZohoBooksOAuthClient client = new ZohoBooksOAuthClient();
        private LocalZohoBookModel objZoho = new LocalZohoBookModel();
        DornevioDbContext db = new DornevioDbContext();
        /// <summary>
        /// Endpoint paths are appended directly to this value, so it must already end with the path
        /// separator.
        /// </summary>
        private readonly string _baseUrl = DORNEVIO.Helpers.CommonLogic.GetConfiguration()["Zoho:BaseUrl"];

        /// <summary>
        /// Records the payment in Zoho for the appointment's invoice. On success it writes the
        /// returned payment id back to the AppointmentPayment row with the same TransactionId.
        /// </summary>
        public async Task<Ret> ZohoPaymentReceipt(AppointmentPaymentEntity entity)
        {
            try
            {
                Ret ret = objZoho.GetZohoAuthentication();
                // Round-trips the authentication data through JSON into a DataTable so columns can
                // be read by name; only row 0 is used, and an empty table throws into the catch
                // below.
                string json = JsonConvert.SerializeObject(ret.data);
                DataTable dt = JsonConvert.DeserializeObject<DataTable>(json);
                var appointment = db.Appointments.Where(x => x.AppointmentId == entity.AppointmentId).SingleOrDefault();
                var service = db.Service.Where(x => x.ServiceId == appointment.ServiceId).SingleOrDefault();
                var patients = db.PatientDetails.Where(x => x.PatientId == entity.UserId).SingleOrDefault();
                // The whole amount is applied to the single invoice stored on the appointment; the
                // payment date and the invoice allocation date are both today's local date in
                // yyyy-MM-dd form.
                var requestBody = new
                {
                    customer_id = patients.ZohoReferenceId,
                    invoices = new[]
                    {
                        new
                        {
                            invoice_id = appointment.ZohoInvoiceId,
                            amount_credited = entity.Amount,
                            date = DateTime.Now.ToString("yyyy-MM-dd"),
                           
                        }
                    },
                    payment_mode = entity.PaymentMode,
                    date = DateTime.Now.ToString("yyyy-MM-dd"),
                    mode = "1",
                    amount = entity.Amount,
                    reference_number = entity.TransactionId
                };
                string requestBodyJson = JsonConvert.SerializeObject(requestBody);

                using HttpClient _httpClient = new HttpClient();
                var requestContent = new StringContent(requestBodyJson, Encoding.UTF8, "application/json");
                // Example: a TokenValidTime of 10:00 gives an expiry of 11:00, so a call at 11:05
                // takes the refresh branch and a call at 10:59 reuses the stored token.
                DateTime tokenExpiresDate = Convert.ToDateTime(dt.Rows[0]["TokenValidTime"].ToString()).AddHours(1);
                if (tokenExpiresDate < DateTime.Now)

                {
                    var resultZoho = await client.ZohoRefreshToken();
                  
                    // The row is reloaded after the refresh so that the OrganizationId used in the
                    // URL comes from the updated record.
                    ret = objZoho.GetZohoAuthentication();
                    json = JsonConvert.SerializeObject(ret.data);
                    dt = JsonConvert.DeserializeObject<DataTable>(json);

                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", resultZoho.data);
                }

                else

                {
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", dt.Rows[0]["AccessToken"].ToString());
                }

                var response = await _httpClient.PostAsync(_baseUrl + "customerpayments?organization_id=" + dt.Rows[0]["OrganizationId"].ToString() + "", requestContent);
                if (response.IsSuccessStatusCode)
                {
                    string responseContent = await response.Content.ReadAsStringAsync();
                    Log.Information(responseContent);
                    // The response nests the created record under "payment", and its payment_id is
                    // read from that object.
                    string payment = JObject.Parse(responseContent)["payment"].ToString();
                  var  payment_id = System.Text.Json.Nodes.JsonNode.Parse(payment)["payment_id"].ToString();

                    var res = db.AppointmentPayment.Where(x=> x.TransactionId == entity.TransactionId).SingleOrDefault();
                    if(res.TransactionId==entity.TransactionId)
                    {
                        res.ZohoPaymentId = payment_id.ToString();
                        db.SaveChanges();
                    }
                    // Success returns a default Ret, not one with status set explicitly.
                    return new Ret();
                }
                else {
                Log.Information("Zoho Books payment " + entity.TransactionId + " refused: " + response.StatusCode);
                return new Ret { status = false, message = "Zoho error " + response.StatusCode };
                }
            }
            catch (Exception e)
            {
                Log.Information("Zoho Books "+e.Message.ToString());

                return new Ret { status = false, message = "Zoho error " + e.Message.ToString() };

            }
        }


        /// <summary>
        /// Fetches the payment modes for the patient's Zoho contact, using the same token check and
        /// refresh as the payment method.
        /// </summary>
        public async Task<Ret> GetZohoPaymentModes(PatientDetails entity)
        {

            try
            {

                Ret ret = objZoho.GetZohoAuthentication();
                string json = JsonConvert.SerializeObject(ret.data);
                DataTable dt = JsonConvert.DeserializeObject<DataTable>(json);

                using HttpClient _httpClient = new HttpClient();

                DateTime tokenExpiresDate = Convert.ToDateTime(dt.Rows[0]["TokenValidTime"].ToString()).AddHours(1);
                if (tokenExpiresDate < DateTime.Now)

                {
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
                // The patient's ZohoReferenceId is sent as the contact_id query value.
                var response = await _httpClient.GetAsync(_baseUrl + "customerpayments/editpage/fromcontacts?contact_id=" + entity.ZohoReferenceId + "&organization_id=" + dt.Rows[0]["OrganizationId"].ToString());
                if (response.IsSuccessStatusCode)
                {
                    string responseContent = await response.Content.ReadAsStringAsync();
                    // Only the "payment_modes" part of the response is kept. It is converted to a
                    // dynamic object and returned as the Ret's data.
                    string paymentModes = JObject.Parse(responseContent)["payment_modes"].ToString();
                    dynamic dynamicJson = JsonConvert.DeserializeObject(paymentModes, typeof(System.Dynamic.ExpandoObject));

                    return new Ret { status = true, data = dynamicJson };
                }
                else { 
                    Log.Information("Zoho Books payment modes refused: " + response.StatusCode);
                    return new Ret { status = false, message = "Zoho error " + response.StatusCode };
                }
            }

            catch (Exception ex)
            {
                Log.Information("Zoho Books " + ex.Message);
                return new Ret { status = false, message = "Zoho error " + ex.Message };
            }
        }
    }
}
