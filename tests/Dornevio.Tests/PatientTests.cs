using DORNEVIO.Helpers;

namespace Dornevio.Tests
{
    [Collection("api")]
    public class PatientTests(ApiFactory api)
    {
        [Fact]
        public async Task P1_RegistersAndUpdatesAPatientWithZohoCustomerMailWhatsappAndNotification()
        {
            // With an expired token, registration must refresh it before creating the Zoho
            // contact.
            api.SetZohoAccessToken("expired-token", DateTime.Now.AddHours(-2));
            string token = await api.AdminToken();
            int id = await api.NewPatient(token, "Amina Haddad", "amina.p1@example.org", "5552000101");

            // Exactly one mail, the portal access mail, is expected for the new patient.
            var mail = Assert.Single(await api.MailsTo("amina.p1@example.org", 1));
            Assert.Equal("Patient Portal Access:", mail.GetProperty("subject").GetString());
            // The generated password is 10 word characters long.
            Assert.Matches("password: \\w{10}<br />", mail.GetProperty("body").GetString());
            var whatsapp = await api.WhatsappTo("5552000101");
            // Registration sends two WhatsApp messages, and the second one is the Arabic
            // translation.
            Assert.Equal(2, whatsapp.Count);
            Assert.StartsWith("[ar] Dear Amina Haddad", whatsapp[1]);
            using (var db = api.Db())
                Assert.Contains(db.Notifications, x => x.UserId == id && x.Type == "Patient Registration");
            // The patient logs in with the generated password read back by PasswordOf, not with a
            // fixed default.
            Assert.True((await api.Login(CommonLogic.Encrypt("amina.p1@example.org"), "", await api.PasswordOf("amina.p1@example.org"))).GetProperty("status").GetBoolean());
            Assert.False((await api.Login(CommonLogic.Encrypt("amina.p1@example.org"), "", "Test@123")).GetProperty("status").GetBoolean());

            string contactId = await api.ZohoContactOf(id);
            Assert.NotNull(contactId);
            // A non-zero UserId makes this an update of the patient just registered.
            var update = await api.Post("Patient/PatientSave", new
            {
                UserId = id, RoleId = 5, UserName = "Amina Haddad", Email = CommonLogic.Encrypt("amina.p1@example.org"), Mobile = CommonLogic.Encrypt("5552000101"),
                DOB = "1958-04-12", City = "Jeddah", PatientAddress = new { Address = "4 Tahlia St", City = "Jeddah" }
            }, token);
            Assert.Equal("Patient updated successfully.", update.GetProperty("message").GetString());
            // The update must reach Zoho as a successful PUT on the patient's existing contact.
            await ApiFactory.Until(api.Received, x => x.GetProperty("requests").EnumerateArray().Any(r => r.GetProperty("method").GetString() == "PUT"
                && r.GetProperty("path").GetString().StartsWith("/books/v3/contacts/" + contactId) && r.GetProperty("status").GetInt32() == 200));
            using (var db = api.Db())
            {
                var details = db.PatientDetails.Single(x => x.PatientId == id);
                // The update keeps the Zoho reference and stores the new city.
                Assert.Equal(("Jeddah", contactId), (details.City, details.ZohoReferenceId));
                Assert.Equal("4 Tahlia St", db.PatientAddress.Single(x => x.PatientId == id).Address);
            }
            // Updating sends no further mail.
            Assert.Single(await api.MailsTo("amina.p1@example.org"));

            // neither an address nor a mobile number
            var bare = await api.Post("Patient/PatientSave", new { UserId = 0, RoleId = 5, UserName = "Rima Haddad", Email = CommonLogic.Encrypt("rima.p1@example.org"), DOB = "1961-09-03" }, token);
            Assert.Equal("Patient saved successfully.", bare.GetProperty("message").GetString());
        }

        [Fact]
        public async Task P2_PatientInformationAndThePatientList()
        {
            string token = await api.AdminToken();
            int id = await api.NewPatient(token, "Bilal Nasser", "bilal.p2@example.org", "5552000201");

            var info = (await api.Post("Patient/GetAllPatientinfo", new { Id = id }, token)).GetProperty("data");
            var patient = info.GetProperty("PatientInfo")[0];
            Assert.Equal(("Bilal Nasser", "105552000201", "Riyadh"), (patient.GetProperty("UserName").GetString(), patient.GetProperty("NationalId").GetString(), patient.GetProperty("City").GetString()));
            // The MRN starts with the first three letters of the name in capitals, then the birth
            // year and month. For example, Layla born 1990-09 gives LAY199009.
            Assert.StartsWith("BIL195804", patient.GetProperty("PatientMRN").GetString());
            Assert.Equal("12 Olaya St", info.GetProperty("patientAddress").GetProperty("Address").GetString());

            var list = await api.Post("Patient/GetAllPatient", new { }, token);
            Assert.Contains(list.GetProperty("data").EnumerateArray(), x => x.GetProperty("UserId").GetInt32() == id);
            // The administrator, user 1, is not listed among patients.
            Assert.DoesNotContain(list.GetProperty("data").EnumerateArray(), x => x.GetProperty("UserId").GetInt32() == 1);

            // the administrator has no patient details
            var none = await api.Post("Patient/GetAllPatientinfo", new { Id = 1 }, token);
            // The administrator has no patient details, so the lookup answers "No data found."
            Assert.Equal("No data found.", none.GetProperty("message").GetString());
        }

        [Fact]
        public async Task P3_ResendsTheRegistrationMail()
        {
            string token = await api.AdminToken();
            int id = await api.NewPatient(token, "Hala Saad", "hala.p3@example.org", "5552000301");
            // Waiting for the registration mail first makes the resent mail the second one.
            await api.MailsTo("hala.p3@example.org", 1);

            var sent = await api.Post("Patient/SendPatientRegistrationMail", new { Id = id }, token);
            Assert.Equal("Mail sent successfully.", sent.GetProperty("message").GetString());
            var mails = await api.MailsTo("hala.p3@example.org", 2);
            Assert.Equal(2, mails.Count);
            // The resent mail carries the patient's current password.
            Assert.Contains("password: " + await api.PasswordOf("hala.p3@example.org") + "<br />", mails[1].GetProperty("body").GetString());

            var unknown = await api.Post("Patient/SendPatientRegistrationMail", new { Id = 99999 }, token);
            Assert.False(unknown.GetProperty("status").GetBoolean());
        }

        [Fact]
        public async Task P4_VitalsNewestFirst()
        {
            string token = await api.AdminToken();
            int id = await api.NewPatient(token, "Omar Fares", "omar.p4@example.org", "5552000401");
            await api.Post("Patient/SavePatientVitals", new { PatientId = id, BP = "140/90", Pulse = "80" }, token);
            var saved = await api.Post("Patient/SavePatientVitals", new { PatientId = id, BP = "130/85", BPValue = 130, BMI = 27.3, Pulse = "72" }, token);
            Assert.Equal("Patient Vitals saved successfully.", saved.GetProperty("message").GetString());

            var vitals = (await api.Post("Patient/GetPatientVitals", new { Id = id }, token)).GetProperty("data");
            // Vitals come back newest first, so the second save is listed first.
            Assert.Equal(["130/85", "140/90"], vitals.EnumerateArray().Select(x => x.GetProperty("BP").GetString()));
            // BMI round-trips as a decimal without losing digits.
            Assert.Equal(27.3m, vitals[0].GetProperty("BMI").GetDecimal());
        }

        [Fact]
        public async Task P5_AddsAndUpdatesAnAddress()
        {
            string token = await api.AdminToken();
            int id = await api.NewPatient(token, "Nour Ali", "nour.p5@example.org", "5552000501");
            var added = await api.Post("Patient/SavePatientAddress", new { PatientId = id, AddressType = "Work", City = "Riyadh", Address = "King Fahd Rd 9" }, token);
            Assert.Equal("Patient Address saved successfully.", added.GetProperty("message").GetString());
            int addressId = added.GetProperty("data").GetProperty("PatientAddressId").GetInt32();

            var updated = await api.Post("Patient/SavePatientAddress", new { PatientAddressId = addressId, PatientId = id, AddressType = "Work", City = "Dammam", Address = "Corniche 3" }, token);
            Assert.Equal(("Patient Address updated successfully.", "Dammam"), (updated.GetProperty("message").GetString(), updated.GetProperty("data").GetProperty("City").GetString()));

            // An unknown address id is refused, not inserted.
            var unknown = await api.Post("Patient/SavePatientAddress", new { PatientAddressId = 99999, PatientId = id, City = "Abha" }, token);
            Assert.False(unknown.GetProperty("status").GetBoolean());
        }

        [Fact]
        public async Task P6_EducationMaterialOfAnAppointment()
        {
            string token = await api.AdminToken();
            // Education material is keyed by appointment id. 6006 needs no matching appointment.
            var saved = await api.Upload("Patient/SavePatientEducation", new() { ["AppointmentId"] = "6006", ["Description"] = "Diet after discharge" }, "UploadFile", "leaflet.pdf", token);
            Assert.Equal("Patient Education saved successfully.", saved.GetProperty("message").GetString());

            var material = Assert.Single((await api.Post("Patient/GetPatientEducation", new { Id = 6006 }, token)).GetProperty("data").EnumerateArray());
            Assert.Equal("Diet after discharge", material.GetProperty("Description").GetString());
            // The file is stored under Uploads/PatientEducation, relative to the working
            // directory, with the returned name.
            Assert.True(File.Exists(Path.GetFullPath("Uploads/PatientEducation/" + material.GetProperty("FileName").GetString())));

            await api.Post("Appointment/DeletePatientEducation", new { Id = material.GetProperty("Id").GetInt32() }, token);
            Assert.Empty((await api.Post("Patient/GetPatientEducation", new { Id = 6006 }, token)).GetProperty("data").EnumerateArray());
            // Deleting an unknown id still answers status true.
            Assert.True((await api.Post("Appointment/DeletePatientEducation", new { Id = 99999 }, token)).GetProperty("status").GetBoolean());

            // A save with no file part stores the record with a null FileName.
            await api.Post("Patient/SavePatientEducation", ApiFactory.NoFile(new() { ["AppointmentId"] = "6007", ["Description"] = "Walk daily" }), token);
            var noFile = Assert.Single((await api.Post("Patient/GetPatientEducation", new { Id = 6007 }, token)).GetProperty("data").EnumerateArray());
            Assert.Equal(System.Text.Json.JsonValueKind.Null, noFile.GetProperty("FileName").ValueKind);
            // a name too long to store: no record
            var failed = await api.Upload("Patient/SavePatientEducation", new() { ["AppointmentId"] = "6008", ["Description"] = "Lost leaflet" }, "UploadFile", ApiFactory.TooLongName, token);
            Assert.False(failed.GetProperty("status").GetBoolean());
            Assert.Empty((await api.Post("Patient/GetPatientEducation", new { Id = 6008 }, token)).GetProperty("data").EnumerateArray());
        }

        [Fact]
        public async Task P7_NotesWithTheirAuthor()
        {
            string token = await api.AdminToken();
            int id = await api.NewPatient(token, "Reem Taha", "reem.p7@example.org", "5552000701");
            var saved = await api.Post("Patient/SavePatientNote", new { PatientId = id, PatientNote = "Prefers morning visits." }, token);
            Assert.Equal("Patient Note saved successfully.", saved.GetProperty("message").GetString());
            await api.Post("Patient/SavePatientNote", new { PatientId = id, PatientNote = "Daughter present at visits." }, token);

            var note = (await api.Post("Patient/GetPatientNoteById", new { Id = id }, token)).GetProperty("data");
            // Given the patient id, the lookup returns the first note together with the author's
            // user name.
            Assert.Equal(("Prefers morning visits.", "Administrator"), (note.GetProperty("PatientNote").GetString(), note.GetProperty("AddedByName").GetString()));
            Assert.Equal(2, (await api.Post("Patient/GetAllPatientNote", new { Id = id }, token)).GetProperty("data").GetArrayLength());

            var none = await api.Post("Patient/GetPatientNoteById", new { Id = 99999 }, token);
            // An unknown id answers "Failed to get data."
            Assert.Equal("Failed to get data.", none.GetProperty("message").GetString());
            int noteId = note.GetProperty("PatientNoteId").GetInt32();
            Assert.Equal(42, await api.AddedByAfter("PatientNote", "PatientNoteId", noteId, () => api.Post("Patient/SavePatientNote", new { PatientNoteId = noteId, PatientId = id, PatientNote = "Prefers evening visits." }, token)));
        }

        [Fact]
        public async Task P8_FamilyMembersOfAFamilyHead()
        {
            string token = await api.AdminToken();
            int head = await api.NewPatient(token, "Karim Haddad", "karim.p8@example.org", "5552000801");
            // The head's registration mail is consumed first, so the member's notice makes a count
            // of two.
            await api.MailsTo("karim.p8@example.org", 1);
            var member = new
            {
                UserId = 0, FamilyHeadId = head, Relation = "Daughter", UserName = "Layla Haddad", Email = CommonLogic.Encrypt("layla.p8@example.org"),
                Mobile = CommonLogic.Encrypt("5552000802"), DOB = "1990-09-03", Gender = "Female", NationalId = "1122334455"
            };
            var saved = await api.Post("Patient/SavePatientFamilyMembers", member, token);
            Assert.Equal("Family Member saved successfully.", saved.GetProperty("message").GetString());
            int memberId = saved.GetProperty("data")[0].GetProperty("MemberId").GetInt32();

            // the member and the family head both hear of it
            Assert.Contains("LAY199009", (await api.MailsTo("layla.p8@example.org", 1))[0].GetProperty("body").GetString());
            // The family head receives a second mail about the new member.
            Assert.Equal(2, (await api.MailsTo("karim.p8@example.org", 2)).Count);
            Assert.Single(await api.WhatsappTo("5552000802"));
            // The head's two registration messages plus one about the member make three.
            Assert.Equal(3, (await api.WhatsappTo("5552000801")).Count);
            using (var db = api.Db())
                Assert.Contains(db.Notifications, x => x.UserId == memberId && x.Type == "Patient Registration");

            // The update leaves out NationalId, and the stored value must survive it.
            var updated = await api.Post("Patient/SavePatientFamilyMembers", new { UserId = memberId, FamilyHeadId = head, Relation = "Niece", UserName = "Layla Haddad", DOB = "1990-09-03" }, token);
            Assert.Equal("Family Member details updated Successfully", updated.GetProperty("message").GetString());
            var family = Assert.Single((await api.Post("Patient/GetPatientFamilyMembers", new { Id = head }, token)).GetProperty("data").EnumerateArray());
            Assert.Equal(("Layla Haddad", "Karim Haddad", "Niece", "1122334455"),
                (family.GetProperty("UserName").GetString(), family.GetProperty("FamilyHeadName").GetString(), family.GetProperty("Relation").GetString(), family.GetProperty("NationalId").GetString()));
        }

        [Fact]
        public async Task H2_NotificationsAreListedAndMarkedRead()
        {
            string admin = await api.AdminToken();
            int id = await api.NewPatient(admin, "Salma Odeh", "salma.h2@example.org", "5552000901");
            string token = await api.TokenOf("salma.h2@example.org");

            // a patient sees only his own, the administrator every patient's
            var own = (await api.Post("Home/GetNotifications", new { }, token)).GetProperty("data").EnumerateArray().ToList();
            Assert.NotEmpty(own);
            Assert.All(own, x => Assert.Equal(id, x.GetProperty("UserId").GetInt32()));
            int notificationId = own[0].GetProperty("NotificationId").GetInt32();
            // The administrator's list includes the patient's notification.
            Assert.Contains((await api.Post("Home/GetNotifications", new { }, admin)).GetProperty("data").EnumerateArray(), x => x.GetProperty("NotificationId").GetInt32() == notificationId);

            // The patient marks the notification read first, then the administrator does. IsRead
            // collects the readers comma-separated, so patient 57 followed by admin 1 gives
            // "57,1".
            await api.Post("Home/UpdateRedNotifications", new { Id = notificationId }, token);
            var read = await api.Post("Home/UpdateRedNotifications", new { Id = notificationId }, admin);
            Assert.Equal(id + ",1", read.GetProperty("data").GetProperty("IsRead").GetString());

            var unknown = await api.Post("Home/UpdateRedNotifications", new { Id = 99999 }, admin);
            // This endpoint reports failure in resCode, not in status.
            Assert.False(unknown.GetProperty("resCode").GetBoolean());
        }

        [Fact]
        public async Task ThePatientModelsRefuseADuplicateEmailOrMobile()
        {
            string token = await api.AdminToken();
            int head = await api.NewPatient(token, "Ziad Amin", "ziad.dup@example.org", "5552001001");

            var sameEmail = await api.Post("Patient/PatientSave", ApiFactory.NewPatientEntity("Ziad Copy", "ziad.dup@example.org", "5552001002"), token);
            Assert.Equal("User already exist with this email.", sameEmail.GetProperty("message").GetString());
            var sameMobile = await api.Post("Patient/PatientSave", ApiFactory.NewPatientEntity("Ziad Copy", "ziad.copy@example.org", "5552001001"), token);
            Assert.Equal("User already exist with this mobile.", sameMobile.GetProperty("message").GetString());
            // A family member is checked against the same mobile numbers as other patients.
            var member = await api.Post("Patient/SavePatientFamilyMembers", new { FamilyHeadId = head, Relation = "Son", UserName = "Sami Amin", Mobile = CommonLogic.Encrypt("5552001001"), DOB = "2001-01-01" }, token);
            Assert.Equal("User already exist with this mobile.", member.GetProperty("message").GetString());

            using var db = api.Db();
            // None of the refused saves left a user behind.
            Assert.DoesNotContain(db.Users, x => x.UserName == "Ziad Copy" || x.UserName == "Sami Amin");
        }
    }
}
