/*
 * Runs the appointment routes end to end as the administrator. It covers booking single and
 * package appointments, assigning clinicians and drivers, recording visit data, statuses, payments
 * and files, and reading dashboards, slots and free staff. Each test builds its own data. Book
 * registers a new patient, creates a portfolio with a 90-priced service through NewService, then
 * saves a WaitList appointment, and the per-test keys in names, emails and mobiles keep rows apart
 * in the shared database. The program makes Zoho calls, sends mails and stores Zoho ids without
 * waiting for them. The tests read these back with the fixture's Until, Stored and MailsTo, which
 * retry for up to ten seconds. Results are checked through the API's read routes, or through a
 * fresh DbContext where no route returns the row.
 */
using DORNEVIO.Helpers;
using System.Text.Json;

namespace Dornevio.Tests
{
    /// <summary>
    /// Shares the one ApiFactory, and so its database and external-service host, with every class
    /// in the "api" collection; tests in the collection run one at a time.
    /// </summary>
    [Collection("api")]
    public class AppointmentTests(ApiFactory api)
    {
        /// <summary>
        /// Holds the ids of everything Book created. AppointmentId is the id that SaveAppointment
        /// returned in data.
        /// </summary>
        private record Booking(int PatientId, int PortfolioId, int ServiceId, int AppointmentId);

        /// <summary>
        /// Most routes put their outcome text in message, and the tests compare those exact texts.
        /// </summary>
        private static string Message(JsonElement answer) => answer.GetProperty("message").GetString();

        /// <summary>
        /// Reads one integer column from every row of a JSON array, in the API's order. It throws
        /// if any row lacks the column or holds a non-number there.
        /// </summary>
        private static List<int> Ids(JsonElement rows, string column) => rows.EnumerateArray().Select(x => x.GetProperty(column).GetInt32()).ToList();

        // a service costing 90 in a portfolio of its own, saved by the administrator
        private async Task<(int PortfolioId, int ServiceId)> NewService(string token, string name)
        {
            // Portfolio/Save returns no id that the helper uses, so the portfolio is found by its
            // name. A repeated name would make Single throw, which is why every caller passes a
            // key of its own.
            await api.Post("Portfolio/Save", new { PortfolioName = name + " care" }, token);
            int portfolioId;
            // A new context for each read makes rows written by the API since then visible,
            // instead of entities an earlier context already tracks.
            using (var db = api.Db())
                portfolioId = db.Portfolio.Single(x => x.PortfolioName == name + " care").PortfolioId;
            // IsPackage 0 makes an ordinary service. Its Charge of 90 matches the AppointmentCost
            // that Appointment sends, so totals such as 90 + 15 in AP7 hold.
            await api.Post("Service/Save", new { ServiceName = name, PortfolioId = portfolioId, Charge = 90, IsPackage = 0 }, token);
            using (var db = api.Db())
                return (portfolioId, db.Service.Single(x => x.ServiceName == name).ServiceId);
        }

        /// <summary>
        /// Builds the body SaveAppointment takes. AppointmentId 0 creates a new appointment, an
        /// existing id updates it, and an unknown id fails (AP1). The status defaults to WaitList,
        /// and the one-off costs equal the 90 charge of NewService.
        /// </summary>
        private static object Appointment(int appointmentId, int patientId, int serviceId, int portfolioId, string preferredDate, string status = "WaitList") => new
        {
            AppointmentId = appointmentId, PatientId = patientId, ServiceId = serviceId, PortfolioId = portfolioId, PreferredDate = preferredDate, PreferredTime = "09:00",
            Address = "12 Olaya St", PaymentType = "Pay Later", AppointmentCost = 90, TotalAppointmentCost = 90, Status = status, TeleConsultation = "No"
        };

        // a new patient (<key>@example.org, with the password mailed to him) booked by the administrator for a new service "<key> visit"
        private async Task<Booking> Book(string token, string key, string mobile, string preferredDate = "2031-01-01")
        {
            // The mobile is passed in plain text; NewPatient encrypts it. The email
            // <key>@example.org is where this patient's password mail goes.
            int patientId = await api.NewPatient(token, "Patient " + key, key + "@example.org", mobile);
            // The service is named "<key> visit", and its portfolio "<key> visit care".
            var (portfolioId, serviceId) = await NewService(token, key + " visit");
            var saved = await api.Post("Appointment/SaveAppointment", Appointment(0, patientId, serviceId, portfolioId, preferredDate), token);
            Assert.Equal("Appointment saved successfully.", Message(saved));
            // data of a successful save is the new appointment's id as a bare number.
            return new Booking(patientId, portfolioId, serviceId, saved.GetProperty("data").GetInt32());
        }

        /// <summary>
        /// Sets the time window, the optional driver and the clinicians through
        /// AddAppointmentResources, and marks the appointment Confirmed. A null driverId assigns no
        /// driver. The fixed AdditionalCharges of 15 is added to the 90 cost, giving the 105 that
        /// AP7 reads. Each clinician id becomes one resource.
        /// </summary>
        private Task<JsonElement> Resources(string token, int appointmentId, string start, string end, int? driverId, params int[] clinicianIds)
        {
            return api.Post("Appointment/AddAppointmentResources", new
            {
                AppointmentId = appointmentId, StartTime = start, EndTime = end, DriverId = driverId, Status = "Confirmed", AdditionalCharges = 15,
                AdditionalChargesReason = "Night visit", Resources = clinicianIds.Select(x => new { ClinicianId = x })
            }, token);
        }

        /// <summary>
        /// Driver/Save returns no id that the helper uses, so the driver's user row is found by
        /// name and by RoleId 11, the role the program gives drivers. The mobile is encrypted
        /// locally with the program's own CommonLogic.Encrypt.
        /// </summary>
        private async Task<int> NewDriver(string token, string name, string mobile)
        {
            await api.Post("Driver/Save", new { DriverName = name, Mobile = CommonLogic.Encrypt(mobile), DrivingLicenceNumber = "DL-" + mobile, LiecenceType = "Light" }, token);
            using var db = api.Db();
            return db.Users.Single(x => x.UserName == name && x.RoleId == 11).UserId;
        }

        /// <summary>
        /// GetByAppointmentId returns one section of an appointment, chosen by key. appointmentInfo
        /// gives res, the appointment row with joined names, and res2, its clinicians. The other
        /// keys used here are vitalsInfo, Allergies, careplan and prescInfo, and any other key is
        /// refused (AP3). The helper returns only data.
        /// </summary>
        private async Task<JsonElement> Info(string token, int appointmentId, string key = "appointmentInfo")
        {
            return (await api.Post("Appointment/GetByAppointmentId", new { key, appointmentId }, token)).GetProperty("data");
        }

        // the Zoho invoice id the program stores for an appointment
        private Task<string> ZohoInvoiceOf(int appointmentId)
        {
            // The invoice is created in Zoho after SaveAppointment has answered, so the helper
            // keeps re-reading the row until ZohoInvoiceId is set, for ten seconds at most.
            return api.Stored(db => db.Appointments.Single(x => x.AppointmentId == appointmentId).ZohoInvoiceId, x => x != null);
        }

        /// <summary>
        /// Keeps the order in which the mails reached the host, which AP7 compares exactly.
        /// </summary>
        private static List<string> Subjects(List<JsonElement> mails) => mails.Select(x => x.GetProperty("subject").GetString()).ToList();

        [Fact]
        public async Task AP1_BooksWithZohoInvoiceRequestMailAndNotificationAndEdits()
        {
            // Stores a Zoho access token that ran out two hours ago, so the Zoho calls below start
            // from an expired token.
            api.SetZohoAccessToken("expired-token", DateTime.Now.AddHours(-2));
            string token = await api.AdminToken();
            int patientId = await api.NewPatient(token, "Patient ap1.lina", "ap1.lina@example.org", "5554000101");
            // The patient's Zoho contact id appears only once Zoho has answered, so it is awaited
            // before the booking.
            string contactId = await api.ZohoContactOf(patientId);
            var (portfolioId, serviceId) = await NewService(token, "ap1.lina visit");
            // The service's Zoho item id is awaited in the same way; the invoice line must carry
            // it.
            string itemId = await api.Stored(db => db.Service.Single(x => x.ServiceId == serviceId).ZohoServiceId, x => x != null);
            var saved = await api.Post("Appointment/SaveAppointment", Appointment(0, patientId, serviceId, portfolioId, "2031-01-01"), token);
            Assert.Equal("Appointment saved successfully.", Message(saved));
            var booking = new Booking(patientId, portfolioId, serviceId, saved.GetProperty("data").GetInt32());

            string invoiceId = await ZohoInvoiceOf(booking.AppointmentId);
            var requests = (await api.Received()).GetProperty("requests").EnumerateArray().ToList();
            // Of all the recorded requests, this picks the invoice creation whose first custom
            // field holds this appointment's id, which is how the program tags an invoice with its
            // appointment. Single requires exactly one such request.
            var invoice = requests.Single(x => x.GetProperty("path").GetString().StartsWith("/books/v3/invoices?")
                && x.GetProperty("body").GetProperty("custom_fields")[0].GetProperty("value").GetInt32() == booking.AppointmentId);
            // The stored invoice id is the one from Zoho's recorded answer to that request.
            Assert.Equal(invoiceId, invoice.GetProperty("answer").GetProperty("invoice").GetProperty("invoice_id").GetString());
            using (var db = api.Db())
            {
                Assert.Equal(itemId, invoice.GetProperty("body").GetProperty("line_items")[0].GetProperty("item_id").GetString());
                // The patient's Zoho contact id goes into zcrm_potential_id of the invoice.
                Assert.Equal(contactId, invoice.GetProperty("body").GetProperty("zcrm_potential_id").GetString());
                // Saving the booking adds exactly one Appointment notification for the patient;
                // AP9 counts from this one.
                Assert.Single(db.Notifications.Where(x => x.UserId == booking.PatientId && x.Type == "Appointment"));
            }
            // After creating the invoice the program also posts to the invoice's draft-status
            // path. This match finds that call by the invoice id.
            Func<JsonElement, bool> draftOfTheInvoice = r => r.GetProperty("path").GetString().StartsWith("/books/v3/invoices/" + invoiceId + "/status/draft");
            // The draft call may arrive after the invoice id is stored, so the test waits until it
            // is recorded and then requires it exactly once.
            var draft = (await ApiFactory.Until(api.Received, x => x.GetProperty("requests").EnumerateArray().Any(draftOfTheInvoice))).GetProperty("requests").EnumerateArray().Single(draftOfTheInvoice);
            Assert.Empty(draft.GetProperty("body").EnumerateObject());

            // The wait lasts until the patient has two mails, his registration mail and this
            // request, and then picks the Appointment Request mail.
            var mail = (await api.MailsTo("ap1.lina@example.org", 2)).Single(x => x.GetProperty("subject").GetString() == "Appointment Request");
            Assert.Contains("Your appointment request is created successfully.", mail.GetProperty("body").GetString());
            Assert.Contains("To complete the appointment payment", mail.GetProperty("body").GetString());

            // Posting the existing id updates the same appointment in place. Only the preferred
            // date changes, from 2031-01-01 to 2031-02-02.
            var edited = await api.Post("Appointment/SaveAppointment", Appointment(booking.AppointmentId, booking.PatientId, booking.ServiceId, booking.PortfolioId, "2031-02-02"), token);
            Assert.Equal("Appointment updated successfully.", Message(edited));
            // The read-back joins the patient and service names onto the updated row.
            var info = (await Info(token, booking.AppointmentId)).GetProperty("res");
            Assert.Equal("2031-02-02", info.GetProperty("PreferredDate").GetString());
            Assert.Equal("Patient ap1.lina", info.GetProperty("PatientName").GetString());
            Assert.Equal("ap1.lina visit", info.GetProperty("ServiceName").GetString());

            // An id with no appointment gives the generic save failure.
            var unknown = await api.Post("Appointment/SaveAppointment", Appointment(99999, booking.PatientId, booking.ServiceId, booking.PortfolioId, "2031-02-02"), token);
            Assert.Equal("Failed to save data. Please try again later!!", Message(unknown));
            // A new appointment for a patient id that does not exist is refused with status false.
            var noPatient = await api.Post("Appointment/SaveAppointment", Appointment(0, 99999, booking.ServiceId, booking.PortfolioId, "2031-02-02"), token);
            Assert.False(noPatient.GetProperty("status").GetBoolean());
        }

        [Fact]
        public async Task AP2_BooksEachServiceOfAPackageOnItsVisitDay()
        {
            string token = await api.AdminToken();
            int patientId = await api.NewPatient(token, "Patient ap2", "ap2.omar@example.org", "5554000201");
            var (portfolioId, serviceId) = await NewService(token, "ap2 check");
            // IsPackage 1 makes a package of 300. Its two entries point at the same single
            // service, on visit days 1 and 7, and only the second is a teleconsultation.
            await api.Post("Service/Save", new
            {
                ServiceName = "ap2 week", PortfolioId = portfolioId, Charge = 300, IsPackage = 1,
                PackageServices = new[] { new { ServiceId = serviceId, VisitDay = "1", TeleConsultation = "No" }, new { ServiceId = serviceId, VisitDay = "7", TeleConsultation = "Yes" } }
            }, token);
            int packageId;
            using (var db = api.Db())
                packageId = db.Service.Single(x => x.ServiceName == "ap2 week").ServiceId;

            // This route takes its fields wrapped in a jsonString object.
            var saved = await api.Post("Appointment/SavePackageAppointments", new { jsonString = new { PatientId = patientId, PackageId = packageId, PreferredDate = "2031-05-01", PreferredTime = "10:00" } }, token);
            Assert.Equal("Package Appointments saved successfully.", Message(saved));
            using (var db = api.Db())
            {
                // Ordered by id, the created visits must match, in order, the ids listed in data.
                var visits = db.Appointments.Where(x => x.PackageId == packageId).OrderBy(x => x.AppointmentId).ToList();
                Assert.Equal(visits.Select(x => x.AppointmentId), saved.GetProperty("data").EnumerateArray().Select(x => x.GetInt32()));
                // A visit day counts from the preferred date as day 1. So day 1 falls on
                // 2031-05-01 itself, and day 7 falls six days later, on 2031-05-07.
                Assert.Equal(["2031-05-01", "2031-05-07"], visits.Select(x => x.PreferredDate));
                Assert.Equal(["No", "Yes"], visits.Select(x => x.TeleConsultation));
                // Every visit books the included service, not the package itself, for the same
                // patient at the preferred time.
                Assert.All(visits, x => Assert.Equal((patientId, serviceId, "10:00"), (x.PatientId, x.ServiceId.Value, x.PreferredTime)));
            }

            // An unknown package id gives "No data found." and books nothing.
            var unknown = await api.Post("Appointment/SavePackageAppointments", new { jsonString = new { PatientId = patientId, PackageId = 99999, PreferredDate = "2031-05-01" } }, token);
            Assert.Equal("No data found.", Message(unknown));
        }

        [Fact]
        public async Task AP3_ReadsAnAppointmentWholeOrBySection()
        {
            string token = await api.AdminToken();
            var booking = await Book(token, "ap3.sara", "5554000301");
            // Without a portfolioId this clinician belongs to no portfolio.
            int clinicianId = await api.NewClinician(token, "Dr ap3", "ap3.dr@example.org", "5554000302");
            // The resources call alone sets the status to Confirmed and links the clinician; no
            // driver is assigned.
            await Resources(token, booking.AppointmentId, "2031-03-03 10:00", "2031-03-03 11:00", null, clinicianId);

            var info = await Info(token, booking.AppointmentId);
            Assert.Equal("Confirmed", info.GetProperty("res").GetProperty("Status").GetString());
            // The clinician's name appears both on the appointment row in res and in the clinician
            // list in res2.
            Assert.Equal("Dr ap3", info.GetProperty("res").GetProperty("ClinicianName").GetString());
            Assert.Equal("Dr ap3", info.GetProperty("res2")[0].GetProperty("ClinicianName").GetString());
            // GetById returns the same res shape as the appointmentInfo section.
            var byId = await api.Post("Appointment/GetById", new { Id = booking.AppointmentId }, token);
            Assert.Equal(booking.PatientId, byId.GetProperty("data").GetProperty("res").GetProperty("PatientId").GetInt32());

            // An unknown id gives status false together with "No data found."
            var unknown = await api.Post("Appointment/GetById", new { Id = 99999 }, token);
            Assert.Equal((false, "No data found."), (unknown.GetProperty("status").GetBoolean(), Message(unknown)));
            // A key outside the known sections is refused with this message, not with an empty
            // result.
            var wrongKey = await api.Post("Appointment/GetByAppointmentId", new { key = "everything", appointmentId = booking.AppointmentId }, token);
            Assert.Equal("Please submit correct data and try again!!!", Message(wrongKey));
            // Without a token the appointment routes flag IsTokenExpired, with a capital T, unlike
            // the account routes.
            var noToken = await api.Post("Appointment/GetByAppointmentId", new { key = "appointmentInfo", appointmentId = booking.AppointmentId });
            Assert.True(noToken.GetProperty("IsTokenExpired").GetBoolean());
            // GetById without a token also turns status false and sends data as a JSON null.
            var byIdNoToken = await api.Post("Appointment/GetById", new { Id = booking.AppointmentId });
            Assert.Equal((false, true, JsonValueKind.Null), (byIdNoToken.GetProperty("status").GetBoolean(), byIdNoToken.GetProperty("IsTokenExpired").GetBoolean(), byIdNoToken.GetProperty("data").ValueKind));
        }

        [Fact]
        public async Task AP4_RecordsTheVisitsVitalsAllergiesAndCarePlan()
        {
            string token = await api.AdminToken();
            var booking = await Book(token, "ap4.hind", "5554000401");
            int id = booking.AppointmentId;

            // The first save for an appointment creates its vitals and the second updates them, so
            // there is one vitals row per appointment and the read gives the latest values.
            Assert.Equal("Appointment Vitals saved successfully.", Message(await api.Post("Appointment/SaveAppointmentVitals", new { AppointmentId = id, BP = "130/85", Pulse = "72" }, token)));
            Assert.Equal("Appointment Vitals updated successfully.", Message(await api.Post("Appointment/SaveAppointmentVitals", new { AppointmentId = id, BP = "120/80", Pulse = "70" }, token)));
            Assert.Equal("120/80", (await Info(token, id, "vitalsInfo")).GetProperty("BP").GetString());

            // The body carries the appointment id twice: at the top and on each allergy.
            var allergies = new { appointmentId = id, Allergies = new[] { new { AppointmentId = id, Allergy = "Penicillin", Reaction = "Rash" }, new { AppointmentId = id, Allergy = "Latex", Reaction = "Itching" } } };
            Assert.Equal("Appointment Allergies & Reactions saved successfully.", Message(await api.Post("Appointment/SaveAppointmentAllergies", allergies, token)));
            // The same two allergies are posted again, and the list below still holds two rows in
            // the posted order, not four.
            await api.Post("Appointment/SaveAppointmentAllergies", allergies, token);
            Assert.Equal(["Penicillin", "Latex"], (await Info(token, id, "Allergies")).EnumerateArray().Select(x => x.GetProperty("Allergy").GetString()));

            // The care plan follows the same rule as the vitals: created once, then updated in
            // place.
            Assert.Equal("Appointment CarePlan saved successfully.", Message(await api.Post("Appointment/SaveAppointmentCarePlan", new { AppointmentId = id, CarePlanContent = "Check glucose daily" }, token)));
            Assert.Equal("Appointment CarePlan updated successfully.", Message(await api.Post("Appointment/SaveAppointmentCarePlan", new { AppointmentId = id, CarePlanContent = "Check glucose twice daily" }, token)));
            Assert.Equal("Check glucose twice daily", (await Info(token, id, "careplan")).GetProperty("CarePlanContent").GetString());
        }

        [Fact]
        public async Task AP5_ListsAppointmentsByRoleAndByPatient()
        {
            string token = await api.AdminToken();
            var mine = await Book(token, "ap5.nora", "5554000501");
            var other = await Book(token, "ap5.faisal", "5554000502");
            int clinicianId = await api.NewClinician(token, "Dr ap5", "ap5.dr@example.org", "5554000503");
            // Only the first booking gets the clinician, so his list below holds exactly that one
            // appointment.
            await Resources(token, mine.AppointmentId, "2031-05-05 10:00", "2031-05-05 11:00", null, clinicianId);

            // The local helper posts the given body with the given caller's token and reads the
            // ids from data.res.
            async Task<List<int>> Listed(string who, object ids) => Ids((await api.Post("Appointment/GetAll", ids, who)).GetProperty("data").GetProperty("res"), "AppointmentId");
            // For the administrator, RoleId 0 and UserId 0 list every appointment, including both
            // bookings.
            var all = await Listed(token, new { RoleId = 0, UserId = 0 });
            Assert.Contains(mine.AppointmentId, all);
            Assert.Contains(other.AppointmentId, all);
            // With the same zero body, the clinician's token lists only the appointment he is
            // assigned to, so the caller's token narrows the list. TokenOf reads his password from
            // his first mail.
            Assert.Equal([mine.AppointmentId], await Listed(await api.TokenOf("ap5.dr@example.org"), new { RoleId = 0, UserId = 0 }));
            // A patient's own token lists only that patient's appointments.
            Assert.Equal([other.AppointmentId], await Listed(await api.TokenOf("ap5.faisal@example.org"), new { RoleId = 0, UserId = 0 }));
            // The administrator can ask for one patient by passing role 5 and that patient's
            // UserId.
            Assert.Equal([mine.AppointmentId], await Listed(token, new { RoleId = 5, UserId = mine.PatientId }));

            // GetAllNew lists the appointments of the patient whose id is sent.
            var byPatient = (await api.Post("Appointment/GetAllNew", new { Id = other.PatientId }, token)).GetProperty("data");
            Assert.Equal([other.AppointmentId], Ids(byPatient.GetProperty("res"), "AppointmentId"));
            Assert.Equal("No data found.", Message(await api.Post("Appointment/GetAllNew", new { Id = 99999 }, token)));
        }

        [Fact]
        public async Task AP6_ReschedulesWithMailsToPatientAndClinician()
        {
            string token = await api.AdminToken();
            var booking = await Book(token, "ap6.reem", "5554000601");
            int clinicianId = await api.NewClinician(token, "Dr ap6", "ap6.dr@example.org", "5554000602");
            await Resources(token, booking.AppointmentId, "2031-06-06 10:00", "2031-06-06 11:00", null, clinicianId);

            // The route takes the new start and end as strings; 15:30 to 16:30 moves the visit two
            // days later and into the afternoon.
            var moved = await api.Post("Appointment/updateTiming", new { AppointmentId = booking.AppointmentId, startTime = "2031-06-08 15:30", endTime = "2031-06-08 16:30" }, token);
            Assert.Equal("Appointment rescheduled successfully.", Message(moved));
            // StartTime is read back in exactly the string form that was sent.
            Assert.Equal("2031-06-08 15:30", (await Info(token, booking.AppointmentId)).GetProperty("res").GetProperty("StartTime").GetString());
            // atLeast 4 also counts the patient's earlier mails, so the wait ends once the
            // rescheduling mail has arrived too. Single then requires exactly one Rescheduled
            // mail.
            var toPatient = (await api.MailsTo("ap6.reem@example.org", 4)).Single(x => x.GetProperty("subject").GetString() == "Appointment Rescheduled");
            // The patient's mail writes the date as yyyy-MM-dd and 15:30 as 03:30 PM.
            Assert.Contains("resecheduled to 2031-06-08 at 03:30 PM", toPatient.GetProperty("body").GetString());
            var toClinician = (await api.MailsTo("ap6.dr@example.org", 3)).Single(x => x.GetProperty("subject").GetString() == "Appointment Rescheduled");
            // The clinician's mail names the patient and writes the same date as 08/06/2031 and
            // the time as 03:30 PM.
            Assert.Contains("with Patient ap6.reem has been rescheduled to 08/06/2031 at 03:30 PM", toClinician.GetProperty("body").GetString());

            // Rescheduling an unknown appointment gives the generic save failure.
            var unknown = await api.Post("Appointment/updateTiming", new { AppointmentId = 99999, startTime = "2031-06-08 15:30", endTime = "2031-06-08 16:30" }, token);
            Assert.Equal("Failed to save data. Please try again later!!", Message(unknown));
        }

        [Fact]
        public async Task AP7_AssignsCliniciansAndADriver()
        {
            string token = await api.AdminToken();
            var booking = await Book(token, "ap7.dana", "5554000701");
            int first = await api.NewClinician(token, "Dr ap7 One", "ap7.one@example.org", "5554000702");
            int second = await api.NewClinician(token, "Dr ap7 Two", "ap7.two@example.org", "5554000703");
            int driverId = await NewDriver(token, "Driver ap7", "5554000704");

            // The first call assigns one clinician and the driver.
            Assert.Equal("Appointment resources saved successfully.", Message(await Resources(token, booking.AppointmentId, "2031-07-07 10:00", "2031-07-07 11:00", driverId, first)));
            // The second call sends both clinicians. The read-back lists first and then second,
            // with no duplicate of first.
            await Resources(token, booking.AppointmentId, "2031-07-07 10:00", "2031-07-07 11:00", driverId, first, second);
            var info = await Info(token, booking.AppointmentId);
            Assert.Equal([first, second], Ids(info.GetProperty("res2"), "ClinicianId"));
            // RemainingClinician holds the second clinician's name.
            Assert.Equal("Dr ap7 Two", info.GetProperty("res").GetProperty("RemainingClinician").GetString());
            Assert.Equal("Driver ap7", info.GetProperty("res").GetProperty("DriverName").GetString());
            // The total is the 90 appointment cost plus the 15 additional charge from Resources:
            // 105.
            Assert.Equal(105, info.GetProperty("res").GetProperty("TotalAppointmentCost").GetDecimal());

            var confirmed = (await api.MailsTo("ap7.dana@example.org", 4)).Where(x => x.GetProperty("subject").GetString() == "Appointment Confirmed").Select(x => x.GetProperty("body").GetString());
            // The confirmation lists the clinicians, comma-separated, after a "Dr." prefix, and
            // writes 10:00 as 10:00 AM.
            Assert.Contains(confirmed, x => x.Contains("with Dr.Dr ap7 One, Dr ap7 Two<br />On 2031-07-07 At 10:00 AM"));
            // The second clinician, added only by the second call, gets exactly his registration
            // mail and then one New Appointment mail.
            Assert.Equal(["User Registration", "New Appointment"], Subjects(await api.MailsTo("ap7.two@example.org", 2)));
            // The wait is for the first clinician's registration and New Appointment mails. The
            // check below then finds only one New Appointment mail, even though the second call
            // named this clinician again.
            await api.MailsTo("ap7.one@example.org", 2);
            Assert.Single(Subjects(await api.MailsTo("ap7.one@example.org")), "New Appointment");

            int otherDriver = await NewDriver(token, "Driver ap7 B", "5554000705");
            // AssignDriver replaces the driver that Resources set, and the read-back shows the new
            // driver's name.
            var assigned = await api.Post("Appointment/AssignDriver", new { AppointmentId = booking.AppointmentId, DriverId = otherDriver }, token);
            Assert.Equal("Driver assigned successfully", Message(assigned));
            Assert.Equal("Driver ap7 B", (await Info(token, booking.AppointmentId)).GetProperty("res").GetProperty("DriverName").GetString());
            // An unknown appointment answers "Failed to get data." here, but the generic save
            // failure from AddAppointmentResources.
            Assert.Equal("Failed to get data.", Message(await api.Post("Appointment/AssignDriver", new { AppointmentId = 99999, DriverId = otherDriver }, token)));
            Assert.Equal("Failed to save data. Please try again later!!", Message(await Resources(token, 99999, "2031-07-07 10:00", "2031-07-07 11:00", null, first)));
        }

        [Fact]
        public async Task AP8_RecordsVisitAndDriverTimesAndMarksCompleted()
        {
            string token = await api.AdminToken();
            var booking = await Book(token, "ap8.yara", "5554000801");
            int id = booking.AppointmentId;
            int clinicianId = await api.NewClinician(token, "Dr ap8", "ap8.dr@example.org", "5554000802");

            // UpdateDriverInOutTiming chooses check-in or check-out by which time is sent: InTime
            // alone checks in, and OutTime alone checks out.
            Assert.Equal("Check-In done successfully", Message(await api.Post("Appointment/UpdateDriverInOutTiming", new { AppointmentId = id, InTime = "09:05" }, token)));
            Assert.Equal("Check-Out done successfully", Message(await api.Post("Appointment/UpdateDriverInOutTiming", new { AppointmentId = id, OutTime = "09:40" }, token)));
            // UpdateInOutTiming works the same way for the visit itself. InTime starts it, and
            // OutTime with Status Completed completes it.
            Assert.Equal("Appointment started successfully", Message(await api.Post("Appointment/UpdateInOutTiming", new { AppointmentId = id, InTime = "09:45" }, token)));
            Assert.Equal("Appointment completed successfully", Message(await api.Post("Appointment/UpdateInOutTiming", new { AppointmentId = id, OutTime = "10:30", Status = "Completed" }, token)));
            var info = (await Info(token, id)).GetProperty("res");
            // All four times are kept as sent, and the status ends as Completed.
            Assert.Equal(("09:05", "09:40", "09:45", "10:30", "Completed"), (info.GetProperty("DriverInTime").GetString(), info.GetProperty("DriverOutTime").GetString(),
                info.GetProperty("InTime").GetString(), info.GetProperty("OutTime").GetString(), info.GetProperty("Status").GetString()));

            var other = await Book(token, "ap8.zaid", "5554000803");
            // This booking never had resources assigned. Marking it completed with a clinician id
            // sets IsMarkAsCompleted to "Yes" and adds that clinician to its list.
            var marked = await api.Post("Appointment/MarkAsCompletedById", new { AppointmentId = other.AppointmentId, ClinicianId = clinicianId, OutTime = "11:00", Status = "Completed" }, token);
            Assert.Equal("Appointment completed successfully", Message(marked));
            var completed = await Info(token, other.AppointmentId);
            Assert.Equal("Yes", completed.GetProperty("res").GetProperty("IsMarkAsCompleted").GetString());
            Assert.Equal([clinicianId], Ids(completed.GetProperty("res2"), "ClinicianId"));
            // Timing updates for an unknown appointment answer "No data found."
            Assert.Equal("No data found.", Message(await api.Post("Appointment/UpdateInOutTiming", new { AppointmentId = 99999, InTime = "09:45" }, token)));
        }

        [Fact]
        public async Task AP9_UpdatesStatusPaymentStatusAndConsent()
        {
            string token = await api.AdminToken();
            var booking = await Book(token, "ap9.maha", "5554000901");
            int id = booking.AppointmentId;

            // UpdateStatus sets the appointment's Status, read back below as Confirmed, and
            // answers with the same text as UpdatePaymentStatus.
            Assert.Equal("Payment status updated successfully.", Message(await api.Post("Appointment/UpdateStatus", new { Id = id, Status = "Confirmed" }, token)));
            // Payments add up: 40 here and 50 in the next call give the PaidAmount of 90 read
            // below. PaymentStatus and PaymentType keep the values of the last call, Paid and
            // Card.
            Assert.Equal("Payment status updated successfully.", Message(await api.Post("Appointment/UpdatePaymentStatus", new { Id = id, Status = "Partly paid", PaymentType = "Cash", PaidAmount = 40 }, token)));
            await api.Post("Appointment/UpdatePaymentStatus", new { Id = id, Status = "Paid", PaymentType = "Card", PaidAmount = 50 }, token);
            Assert.Equal("Consent status updated successfully.", Message(await api.Post("Appointment/UpdateConsentStatus", new { Id = id, IsConsentSend = true }, token)));
            // without a token neither the payment nor the consent changes
            Assert.True((await api.Post("Appointment/UpdatePaymentStatus", new { Id = id, Status = "Refunded", PaymentType = "Cash", PaidAmount = 500 })).GetProperty("IsTokenExpired").GetBoolean());
            Assert.True((await api.Post("Appointment/UpdateConsentStatus", new { Id = id, IsConsentSend = false })).GetProperty("IsTokenExpired").GetBoolean());
            var info = (await Info(token, id)).GetProperty("res");
            // The refused calls without a token left 90, Paid, Card and the consent flag true
            // unchanged.
            Assert.Equal(("Confirmed", "Paid", "Card", 90m, true), (info.GetProperty("Status").GetString(), info.GetProperty("PaymentStatus").GetString(),
                info.GetProperty("PaymentType").GetString(), info.GetProperty("PaidAmount").GetDecimal(), info.GetProperty("IsConsentSend").GetBoolean()));
            using (var db = api.Db())
                Assert.Equal(3, db.Notifications.Count(x => x.UserId == booking.PatientId && x.Type == "Appointment"));
            // An unknown id answers "No data found." and changes nothing.
            Assert.Equal("No data found.", Message(await api.Post("Appointment/UpdateStatus", new { Id = 99999, Status = "Confirmed" }, token)));
        }

        [Fact]
        public async Task AP10_CancelsWithTheReasonAndRefusesAnUnknownAppointment()
        {
            string token = await api.AdminToken();
            var booking = await Book(token, "ap10.lama", "5554001001");

            // Cancelling sets the status to Cancelled and stores the reason given.
            var cancelled = await api.Post("Appointment/CancelAppointments", new { AppointmentId = booking.AppointmentId, CancelationReason = "Travelling" }, token);
            Assert.Equal("Appointment cancelled successfully.", Message(cancelled));
            var info = (await Info(token, booking.AppointmentId)).GetProperty("res");
            Assert.Equal(("Cancelled", "Travelling"), (info.GetProperty("Status").GetString(), info.GetProperty("CancelationReason").GetString()));

            var unknown = await api.Post("Appointment/CancelAppointments", new { AppointmentId = 99999, CancelationReason = "Travelling" }, token);
            // An unknown appointment gives status false with a message specific to cancelling.
            Assert.Equal((false, "Failed to cancel appointments."), (unknown.GetProperty("status").GetBoolean(), Message(unknown)));
        }

        [Fact]
        public async Task AP11_SavesAndReadsThePrescription()
        {
            string token = await api.AdminToken();
            var booking = await Book(token, "ap11.ali", "5554001101");
            int id = booking.AppointmentId;
            // The medicine is added to the catalogue so that GetMedicineForPresc below can list
            // it.
            await api.Post("Medicine/Save", new { MedicineName = "Metformin ap11", Status = "Active" }, token);

            var saved = await api.Post("Appointment/SaveAppointmentPrescription", new { AppointmentId = id, Prescription = "Metformin 500 mg", DoctorNotes = "After meals" }, token);
            Assert.Equal("Appointment Prescription saved successfully.", Message(saved));
            // A second save for the same appointment replaces the prescription; both reads below
            // give 850 mg.
            await api.Post("Appointment/SaveAppointmentPrescription", new { AppointmentId = id, Prescription = "Metformin 850 mg", DoctorNotes = "After meals" }, token);
            var prescription = (await api.Post("Appointment/GetByIdPresc", new { Id = id }, token)).GetProperty("data");
            Assert.Equal("Metformin 850 mg", prescription.GetProperty("Prescription").GetString());
            Assert.Equal("Metformin 850 mg", (await Info(token, id, "prescInfo")).GetProperty("Prescription").GetString());
            // An unknown id answers "No data found."
            Assert.Equal("No data found.", Message(await api.Post("Appointment/GetByIdPresc", new { Id = 99999 }, token)));

            // The medicines offered for a prescription include the one just added to the
            // catalogue.
            var medicines = (await api.Post("Appointment/GetMedicineForPresc", new { Id = id }, token)).GetProperty("data");
            Assert.Contains("Metformin ap11", medicines.EnumerateArray().Select(x => x.GetProperty("MedicineName").GetString()));
        }

        [Fact]
        public async Task AP12_KeepsTheVisitDetailsAndListsThoseOfCompletedVisits()
        {
            string token = await api.AdminToken();
            var booking = await Book(token, "ap12.rami", "5554001201");
            int id = booking.AppointmentId;

            // JsonContent is kept as an opaque string. The second save replaces it, and the
            // read-backs compare the exact text.
            Assert.Equal("Appointment saved successfully.", Message(await api.Post("Appointment/SaveAppointmentDetails", new { AppointmentId = id, JsonContent = "{\"wound\":\"open\"}" }, token)));
            await api.Post("Appointment/SaveAppointmentDetails", new { AppointmentId = id, JsonContent = "{\"wound\":\"healing\"}" }, token);
            Assert.Equal("{\"wound\":\"healing\"}", (await api.Post("Appointment/GetAppointmentDetailsById", new { Id = id }, token)).GetProperty("data").GetProperty("JsonContent").GetString());
            // The stored details also appear on the appointment row in the appointmentInfo
            // section.
            Assert.Equal("{\"wound\":\"healing\"}", (await Info(token, id)).GetProperty("res").GetProperty("JsonContent").GetString());

            // The local helper lists the appointment ids that GetCompletedAppointmentDetails
            // returns.
            async Task<List<int>> Completed() => Ids((await api.Post("Appointment/GetCompletedAppointmentDetails", new { }, token)).GetProperty("data"), "AppointmentId");
            Assert.DoesNotContain(id, await Completed());
            // Details that are already saved count as completed only once the appointment's status
            // is Completed.
            await api.Post("Appointment/UpdateStatus", new { Id = id, Status = "Completed" }, token);
            Assert.Contains(id, await Completed());
        }

        [Fact]
        public async Task AP13_UploadsListsAndDeletesClinicalPhotographs()
        {
            string token = await api.AdminToken();
            var booking = await Book(token, "ap13.huda", "5554001301");
            var fields = new Dictionary<string, string> { ["AppointmentId"] = booking.AppointmentId.ToString(), ["Description"] = "Left heel" };

            // The upload sends a three-byte file under UploadFile, with AppointmentId and
            // Description as form fields.
            Assert.Equal("Clinical Photography saved successfully.", Message(await api.Upload("Appointment/SaveClinicalPhotography", fields, "UploadFile", "heel.png", token)));
            // Single requires that exactly one photograph is listed for the appointment.
            var photo = (await api.Post("Appointment/GetClinicalPhotography", new { Id = booking.AppointmentId }, token)).GetProperty("data").EnumerateArray().Single();
            // UserName is the uploader's name, the administrator here.
            Assert.Equal(("Left heel", "Administrator"), (photo.GetProperty("Description").GetString(), photo.GetProperty("UserName").GetString()));
            // FileName is the stored name under Uploads/ClinicalPhotography, relative to the
            // working directory. It keeps the .png extension of the uploaded name.
            string file = Path.GetFullPath("Uploads/ClinicalPhotography/" + photo.GetProperty("FileName").GetString());
            Assert.EndsWith(".png", file);
            Assert.True(File.Exists(file));

            Assert.Equal("Record deleted successfully.", Message(await api.Post("Appointment/DeleteClinicalPhotography", new { Id = photo.GetProperty("Id").GetInt32() }, token)));
            // Deleting the record also removes its file from disk.
            Assert.False(File.Exists(file));
            // Deleting an id that does not exist still answers status true.
            Assert.True((await api.Post("Appointment/DeleteClinicalPhotography", new { Id = 99999 }, token)).GetProperty("status").GetBoolean());
            // A name too long for the folder and a form with no file both fail as a save failure
            // and store no record.
            Assert.Equal("Failed to save data. Please try again later!!", Message(await api.Upload("Appointment/SaveClinicalPhotography", fields, "UploadFile", ApiFactory.TooLongName, token)));
            Assert.Equal("Failed to save data. Please try again later!!", Message(await api.Post("Appointment/SaveClinicalPhotography", ApiFactory.NoFile(fields), token)));
            // With no photographs left, the list answers "Failed to get data." and not an empty
            // array.
            Assert.Equal("Failed to get data.", Message(await api.Post("Appointment/GetClinicalPhotography", new { Id = booking.AppointmentId }, token)));

            // two photographs saved at once keep a file each
            await Task.WhenAll(api.Upload("Appointment/SaveClinicalPhotography", fields, "UploadFile", "heel.png", token), api.Upload("Appointment/SaveClinicalPhotography", fields, "UploadFile", "toe.png", token));
            var files = (await api.Post("Appointment/GetClinicalPhotography", new { Id = booking.AppointmentId }, token)).GetProperty("data").EnumerateArray().Select(x => x.GetProperty("FileName").GetString()).ToList();
            Assert.Equal(2, files.Distinct().Count());
        }

        [Fact]
        public async Task AP14_KeepsOneEndorsementFileAnAppointment()
        {
            string token = await api.AdminToken();
            var booking = await Book(token, "ap14.adel", "5554001401");
            var fields = new Dictionary<string, string> { ["AppointmentId"] = booking.AppointmentId.ToString(), ["Description"] = "Insurer form" };

            // The first endorsement upload for the appointment creates its record.
            Assert.Equal("Endorsement File saved successfully.", Message(await api.Upload("Appointment/SaveEndorsementFile", fields, "UploadFile", "form.pdf", token)));
            fields["Description"] = "Signed insurer form";
            // A second upload with a new description replaces the first, so the list below still
            // holds a single file.
            await api.Upload("Appointment/SaveEndorsementFile", fields, "UploadFile", "signed.pdf", token);
            var file = (await api.Post("Appointment/GetEndorsementFile", new { Id = booking.AppointmentId }, token)).GetProperty("data").EnumerateArray().Single();
            Assert.Equal("Signed insurer form", file.GetProperty("Description").GetString());
            // The replacement's file is on disk under Uploads/Endorsement.
            Assert.True(File.Exists(Path.GetFullPath("Uploads/Endorsement/" + file.GetProperty("FileName").GetString())));
            // a replacement that is not stored leaves the file kept
            Assert.Equal("Failed to save data. Please try again later!!", Message(await api.Upload("Appointment/SaveEndorsementFile", fields, "UploadFile", ApiFactory.TooLongName, token)));
            Assert.Equal("Failed to save data. Please try again later!!", Message(await api.Post("Appointment/SaveEndorsementFile", ApiFactory.NoFile(fields), token)));
            // The record still names the same file, and that file is still on disk.
            var kept = (await api.Post("Appointment/GetEndorsementFile", new { Id = booking.AppointmentId }, token)).GetProperty("data").EnumerateArray().Single();
            Assert.Equal(file.GetProperty("FileName").GetString(), kept.GetProperty("FileName").GetString());
            Assert.True(File.Exists(Path.GetFullPath("Uploads/Endorsement/" + kept.GetProperty("FileName").GetString())));
            // An unknown appointment answers "Failed to get data."
            Assert.Equal("Failed to get data.", Message(await api.Post("Appointment/GetEndorsementFile", new { Id = 99999 }, token)));
        }

        [Fact]
        public async Task AP15_UploadsListsAndDeletesConsultationDocuments()
        {
            string token = await api.AdminToken();
            var booking = await Book(token, "ap15.salma", "5554001501");
            var fields = new Dictionary<string, string> { ["AppointmentId"] = booking.AppointmentId.ToString(), ["Description"] = "Lab report" };

            // Consultation documents follow the same upload form as photographs and are stored
            // under Uploads/ConsultationDocuments.
            Assert.Equal("Consultation Documents saved successfully.", Message(await api.Upload("Appointment/UploadConsultationDocuments", fields, "UploadFile", "report.pdf", token)));
            var document = (await api.Post("Appointment/GetConsultationDocuments", new { Id = booking.AppointmentId }, token)).GetProperty("data").EnumerateArray().Single();
            Assert.Equal("Lab report", document.GetProperty("Description").GetString());
            string file = Path.GetFullPath("Uploads/ConsultationDocuments/" + document.GetProperty("FileName").GetString());
            Assert.True(File.Exists(file));
            // Id 0 lists every appointment's documents
            Assert.Contains((await api.Post("Appointment/GetConsultationDocuments", new { Id = 0 }, token)).GetProperty("data").EnumerateArray(),
                x => x.GetProperty("Id").GetInt32() == document.GetProperty("Id").GetInt32());

            Assert.Equal("Record deleted successfully.", Message(await api.Post("Appointment/DeleteConsultationDocuments", new { Id = document.GetProperty("Id").GetInt32() }, token)));
            // Deleting the record removes the file from disk.
            Assert.False(File.Exists(file));
            // As with photographs, deleting an unknown id answers status true.
            Assert.True((await api.Post("Appointment/DeleteConsultationDocuments", new { Id = 99999 }, token)).GetProperty("status").GetBoolean());
            Assert.Equal("Failed to save data. Please try again later!!", Message(await api.Upload("Appointment/UploadConsultationDocuments", fields, "UploadFile", ApiFactory.TooLongName, token)));
            Assert.Equal("Failed to save data. Please try again later!!", Message(await api.Post("Appointment/UploadConsultationDocuments", ApiFactory.NoFile(fields), token)));
            // With nothing left, this route answers an empty data array, unlike
            // GetClinicalPhotography, which reports a failure on an empty list.
            Assert.Empty((await api.Post("Appointment/GetConsultationDocuments", new { Id = booking.AppointmentId }, token)).GetProperty("data").EnumerateArray());
        }

        [Fact]
        public async Task AP16_PaysTheInvoiceInZohoAndReadsThePaymentModes()
        {
            // The Zoho calls below again start from an access token that expired two hours ago.
            api.SetZohoAccessToken("expired-token", DateTime.Now.AddHours(-2));
            string token = await api.AdminToken();
            var booking = await Book(token, "ap16.khalid", "5554001601");
            // Both Zoho ids must be stored before the payment, because the payment request checked
            // below carries them.
            string contactId = await api.ZohoContactOf(booking.PatientId);
            string invoiceId = await ZohoInvoiceOf(booking.AppointmentId);

            // A cash payment of the full 90, with a TransactionId that identifies the request sent
            // to Zoho.
            var paid = await api.Post("Appointment/AddAppointmentPayment", new
            {
                AppointmentId = booking.AppointmentId, UserId = booking.PatientId, Amount = 90, TransactionId = "TX-AP16", Status = "Paid", ServiceId = booking.ServiceId, PaymentMode = "Cash"
            }, token);
            Assert.Equal("Appointment Payment saved successfully.", Message(paid));
            // The program sends the TransactionId as reference_number, and this match finds the
            // customer payment request by it.
            Func<JsonElement, bool> paymentOfAP16 = r => r.GetProperty("path").GetString().StartsWith("/books/v3/customerpayments?") && r.GetProperty("body").GetProperty("reference_number").GetString() == "TX-AP16";
            // The payment reaches Zoho after the route has answered, so the test waits for the
            // request and requires it exactly once.
            var payment = (await ApiFactory.Until(api.Received, x => x.GetProperty("requests").EnumerateArray().Any(paymentOfAP16))).GetProperty("requests").EnumerateArray().Single(paymentOfAP16);
            // The payment names the patient's contact and the appointment's invoice and carries
            // the amount of 90.
            Assert.Equal((contactId, invoiceId, 90m), (payment.GetProperty("body").GetProperty("customer_id").GetString(),
                payment.GetProperty("body").GetProperty("invoices")[0].GetProperty("invoice_id").GetString(), payment.GetProperty("body").GetProperty("amount").GetDecimal()));
            string paymentId = payment.GetProperty("answer").GetProperty("payment").GetProperty("payment_id").GetString();
            // The payment id from Zoho's recorded answer is stored on the payment row; the test
            // waits until the stored value equals it.
            await api.Stored(db => db.AppointmentPayment.Single(x => x.TransactionId == "TX-AP16").ZohoPaymentId, x => x == paymentId);

            // The full payment list joins the service name and shows the stored Zoho payment id.
            var all = (await api.Post("Appointment/GetAllAppointmentPayment", new { }, token)).GetProperty("data").EnumerateArray().Single(x => x.GetProperty("TransactionId").GetString() == "TX-AP16");
            Assert.Equal(("ap16.khalid visit", paymentId), (all.GetProperty("ServiceName").GetString(), all.GetProperty("ZohoPaymentId").GetString()));
            // With an empty body, the caller's token picks whose payments are listed; the patient
            // sees only his own.
            var own = (await api.Post("Appointment/GetAppointmentPaymentById", new { }, await api.TokenOf("ap16.khalid@example.org"))).GetProperty("data");
            Assert.Equal(["TX-AP16"], own.EnumerateArray().Select(x => x.GetProperty("TransactionId").GetString()));
            // The administrator has made no payments of his own, so his list is empty.
            Assert.Empty((await api.Post("Appointment/GetAppointmentPaymentById", new { }, token)).GetProperty("data").EnumerateArray());

            // Payment modes are fetched from Zoho for a contact, and Cash is among them.
            var modes = (await api.Post("Appointment/GetZohoPaymentModes", new { ZohoReferenceId = contactId }, token)).GetProperty("data");
            Assert.Contains("Cash", modes.EnumerateArray().Select(x => x.GetProperty("name").GetString()));
            var unknown = await api.Post("Appointment/GetZohoPaymentModes", new { ZohoReferenceId = "no-such-contact" }, token);
            // An unknown contact makes Zoho answer NotFound, and the route passes that on in its
            // message with status false.
            Assert.Equal((false, "Zoho error NotFound"), (unknown.GetProperty("status").GetBoolean(), Message(unknown)));
        }

        [Fact]
        public async Task AP17_CountsTheDashboardAndListsTodaysAppointments()
        {
            string token = await api.AdminToken();
            // The first booking falls on 2032-03-05, inside the March range of the dashboard
            // below.
            var booking = await Book(token, "ap17.ola", "5554001701", "2032-03-05");
            // The second appointment is in March too and is saved directly as Confirmed.
            var second = await api.Post("Appointment/SaveAppointment", Appointment(0, booking.PatientId, booking.ServiceId, booking.PortfolioId, "2032-03-20", "Confirmed"), token);
            // Cancelling the first leaves March with one Confirmed and one Cancelled appointment
            // and none on WaitList.
            await api.Post("Appointment/CancelAppointments", new { AppointmentId = booking.AppointmentId, CancelationReason = "Better" }, token);
            // The April appointment lies outside the range and must not be counted.
            await api.Post("Appointment/SaveAppointment", Appointment(0, booking.PatientId, booking.ServiceId, booking.PortfolioId, "2032-04-20"), token);

            // Id picks this test's portfolio, so appointments from other tests are not counted.
            // The counts are 2 in total (the March pair), 1 patient, 1 Confirmed, 0 WaitList and 1
            // Cancelled.
            var counts = (await api.Post("Appointment/Dashboard", new { FromDate = "2032-03-01", ToDate = "2032-03-31", Id = booking.PortfolioId }, token)).GetProperty("data");
            Assert.Equal((2, 1, 1, 0, 1), (counts.GetProperty("TotalAppointments").GetInt32(), counts.GetProperty("TotalPatients").GetInt32(), counts.GetProperty("Confirmed").GetInt32(),
                counts.GetProperty("WaitList").GetInt32(), counts.GetProperty("Cancelled").GetInt32()));
            // With Id 0, the patient's token limits the count to his own appointments, which are
            // the same two in March.
            var patientsView = (await api.Post("Appointment/Dashboard", new { FromDate = "2032-03-01", ToDate = "2032-03-31", Id = 0 }, await api.TokenOf("ap17.ola@example.org"))).GetProperty("data");
            Assert.Equal(2, patientsView.GetProperty("TotalAppointments").GetInt32());

            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // Moves the confirmed appointment to 23:00–23:30 today, with no clinicians or driver,
            // so it counts as today's.
            await Resources(token, second.GetProperty("data").GetInt32(), today + " 23:00", today + " 23:30", null);
            var todays = (await api.Post("Appointment/GetAllTodayAppointmentsById", new { }, token)).GetProperty("data");
            // Among today's appointments exactly one belongs to this patient, listed with his
            // name.
            Assert.Equal(["Patient ap17.ola"], todays.EnumerateArray().Where(x => x.GetProperty("PatientId").GetInt32() == booking.PatientId).Select(x => x.GetProperty("PatientName").GetString()));
        }

        [Fact]
        public async Task AP18_ListsBookedSlotsAndLeavesBusyCliniciansAndDriversOutOfTheFreeLists()
        {
            string token = await api.AdminToken();
            var booking = await Book(token, "ap18.tala", "5554001801");
            int clinicianId = await api.NewClinician(token, "Dr ap18", "ap18.dr@example.org", "5554001802");
            int driverId = await NewDriver(token, "Driver ap18", "5554001803");
            // Books the clinician and the driver from 10:00 to 11:00 on 2033-08-08.
            await Resources(token, booking.AppointmentId, "2033-08-08 10:00", "2033-08-08 11:00", driverId, clinicianId);

            // The clinician's slots for that date hold this appointment, and the next day has
            // none.
            var slots = (await api.Post("Appointment/GetPhysicianSlots", new { Id = clinicianId, Date = "2033-08-08" }, token)).GetProperty("data");
            Assert.Equal([booking.AppointmentId], Ids(slots, "AppointmentId"));
            Assert.Equal("No data found.", Message(await api.Post("Appointment/GetPhysicianSlots", new { Id = clinicianId, Date = "2033-08-09" }, token)));

            // Reports whether this test's clinician and driver appear among those free for a
            // window. Clinicians come under data.clinicians, while drivers come directly in data.
            async Task<(bool Clinician, bool Driver)> Free(string start, string end)
            {
                var clinicians = (await api.Post("Appointment/GetAvlPhysiciansBetweenGivenSlots", new { startTime = start, endTime = end }, token)).GetProperty("data").GetProperty("clinicians");
                var drivers = (await api.Post("Appointment/GetAvlDriversBetweenGivenSlots", new { startTime = start, endTime = end }, token)).GetProperty("data");
                return (Ids(clinicians, "UserId").Contains(clinicianId), Ids(drivers, "UserId").Contains(driverId));
            }
            // A window from 10:30 to 11:30 overlaps the end of the booking, so both are busy.
            Assert.Equal((false, false), await Free("2033-08-08 10:30", "2033-08-08 11:30"));
            // A window from 09:00 to 12:00 contains the whole booking, so both are busy.
            Assert.Equal((false, false), await Free("2033-08-08 09:00", "2033-08-08 12:00"));
            // A window starting at 11:00, exactly when the booking ends, does not conflict, so
            // both are free.
            Assert.Equal((true, true), await Free("2033-08-08 11:00", "2033-08-08 12:00"));

            await api.Post("Appointment/CancelAppointments", new { AppointmentId = booking.AppointmentId, CancelationReason = "Ill" }, token);
            // Once the appointment is cancelled, it no longer keeps either of them busy or fills a
            // slot.
            Assert.Equal((true, true), await Free("2033-08-08 10:30", "2033-08-08 11:30"));
            Assert.Equal("No data found.", Message(await api.Post("Appointment/GetPhysicianSlots", new { Id = clinicianId, Date = "2033-08-08" }, token)));
        }
    }
}
