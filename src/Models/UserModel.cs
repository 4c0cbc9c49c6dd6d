/*
 * Manages user accounts on one shared database context: staff and patient creation, edits, status
 * changes, profile photos, clinician portfolios and the notifications and credential messages sent
 * when an account is created. Save and RegisterPatient both reject an email or mobile already held
 * by a user whose Status is not "InActive", insert the user, and only then add dependent rows,
 * because those rows need the UserId the database assigns. Email, WhatsApp and notification
 * messages go out after the user row is committed. Emails are sent on separate threads through
 * sendemail, which logs and swallows its own errors. Every public method catches exceptions, logs
 * the message and returns a Ret with status false rather than throwing.
 */
using System.IO;
using Serilog;
using Twilio.Types;
using Twilio.Rest.Api.V2010.Account;
using DORNEVIO.Helpers;
using DORNEVIO.Entities;
using DORNEVIO.Helpers.JWT;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using RestSharp;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace DORNEVIO.Models
{
    public class UserModel : MasterModel
    {
        /// <summary>
        /// One context per model instance, shared by every method here, so each SaveChanges commits
        /// whatever any earlier step has tracked but not yet saved.
        /// </summary>
        private DornevioDbContext db = new DornevioDbContext();
        /// <summary>
        /// Lower-case list; AddProfilePhoto lower-cases the uploaded extension before checking it,
        /// so ".PNG" also passes.
        /// </summary>
        private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".gif"];

        //save user
        public Ret Save(UserCollection collection, JwtStatus jwtData)
        {
            // Creates a user when UserId is 0 and otherwise updates that user, after checking that
            // the email and mobile are not in use elsewhere.
            try
            {
                UserEntity user = null;
                string message = "";
                if (!string.IsNullOrEmpty(collection.Email))
                {

                    // Excluding the user's own id lets an edit keep its current email. Excluding
                    // "InActive" users lets their email be reused. The comparison is on the value
                    // exactly as received, which is the same encoded form that is stored.
                    user = db.Users.Where(x => (x.Email == collection.Email && x.Status != "InActive" && x.UserId != collection.UserId)).FirstOrDefault();
                    if (user != null)
                    {
                        return new Ret
                        {
                            status = false,
                            message = "User already exists with this email"
                        };
                    }

                }
                if (!string.IsNullOrEmpty(collection.Mobile))
                {

                    // Same rule as the email check, applied to the mobile. A request with both
                    // fields taken reports only the email clash, because that check returns first.
                    user = db.Users.Where(x => (x.Mobile == collection.Mobile && x.Status != "InActive" && x.UserId != collection.UserId)).FirstOrDefault();
                    if (user != null)
                    {
                        return new Ret
                        {
                            status = false,
                            message = "User already exists with this mobile"
                        };
                    }

                }
                // Built from the incoming UserId before any insert, so the message still reflects
                // whether the request was a create or an edit.
                var msg = SaveSuccessMessage(collection.UserId, "User");

                if (collection.UserId == 0)
                {
                    // A generated password is stored only in encrypted form. The plain value stays
                    // in newPassword, which is the only copy later put into the email and WhatsApp
                    // text.
                    string newPassword = CommonLogic.NewPassword();
                    string Password = CommonLogic.Encrypt(newPassword);
                    UserEntity entity = new UserEntity
                    {
                        Password = Password,
                        AddedBy = jwtData.UserId,
                        UserName = collection.UserName,
                        Email = collection.Email,
                        Mobile = collection.Mobile,
                        DOB = collection.DOB,
                        RoleId = collection.RoleId,
                        CreatedDate = DateTime.Now,
                        Gender = collection.Gender,
                    };
                    db.Users.Add(entity);
                    // This first commit is needed so that entity.UserId holds the
                    // database-assigned key before the portfolio rows below reference it.
                    db.SaveChanges();

                    // A null clinicianPortfolios throws at Count, which the catch turns into a
                    // failure. By then the user row is already committed.
                    if (collection.clinicianPortfolios.Count > 0)
                    {
                        foreach (var item in collection.clinicianPortfolios)
                        {
                            ClinicianPortfolioEntity entity1 = new ClinicianPortfolioEntity
                            {
                                PortfolioId = item.PortfolioId,
                                UserId = entity.UserId,
                            };
                            db.ClinicianPortfolio.Add(entity1);
                        }
                        db.SaveChanges();
                    }

                    if (collection.Email != null && collection.Email != "")
                    {
                        string body = MailContent(collection.UserName, collection.Email, newPassword);
                        // collection.Email holds Base64 text of encrypted bytes, so it is decoded
                        // and decrypted to get the real address. Role 5 gets the "Patient Portal
                        // Access" subject and every other role gets "User Registration". Running
                        // on its own thread means the request does not wait for the mail server.
                        Thread email = new Thread(delegate () { this.sendemail(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(collection.Email)), collection.RoleId == 5 ? "Patient Portal Access" : "User Registration", body); });
                        email.Priority = ThreadPriority.Highest; email.Start();
                    }

                    SaveNotifications("User Registration", "Your profile is created successfully & login credentials sent to your registered Email.", "New profile is created for " + collection.UserName, entity.UserId, "");

                    CommonLogic common = new CommonLogic();
                    ConfigKeyInfo configData = common.getConfigValues();
                    // The login name in the message is the decrypted email, or the decrypted
                    // mobile when Email is null. The text includes the plain generated password
                    // and the configured HOME_URL.
                    var msg1 = "Dear " + collection.UserName + ",\nYour profile is created with following credentials: \nusername: " + CommonLogic.DecryptStringFromBytes(Convert.FromBase64String((collection.Email == null) ? collection.Mobile : collection.Email)) + "\npassword:" + newPassword + "\nPlease click on the below link to login to the portal or login with mobile app.\nLink: " + configData.HOME_URL + " \nFrom Renvovan.";
                    if (!string.IsNullOrEmpty(collection.Mobile))
                    {
                        // Sent twice: first as written, then after CommonLogic.TranslateText. The
                        // null check inside is a second guard, since the IsNullOrEmpty test above
                        // already excludes null.
                        WhatsappModel.SendToWhatsapp((collection.Mobile == null ? "" : CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(collection.Mobile))), msg1);
                        WhatsappModel.SendToWhatsapp((collection.Mobile == null ? "" : CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(collection.Mobile))), CommonLogic.TranslateText(msg1));
                    }
                }
                else
                {
                    // A missing UserId gives null here, and the next line throws. The catch then
                    // reports a failed save.
                    UserEntity user1 = db.Users.Where(x => x.UserId == collection.UserId).FirstOrDefault();
                    user1.UserName = collection.UserName;
                    user1.Mobile = collection.Mobile;
                    user1.Email = collection.Email;
                    user1.DOB = collection.DOB;
                    user1.Gender = collection.Gender;
                    user1.RoleId = collection.RoleId;
                    user1.UpdatedBy = jwtData.UserId;
                    user1.UpdatedDate = DateTime.Now;
                    // Existing portfolio links are replaced only when the request brings at least
                    // one. An empty list leaves the current links untouched, so this path cannot
                    // clear all of a user's portfolios.
                    if (collection.clinicianPortfolios.Count > 0)
                    {
                        var list = db.ClinicianPortfolio.Where(x => x.UserId == collection.UserId).ToList();
                        if (list.Count > 0)
                        {
                            db.ClinicianPortfolio.RemoveRange(list);
                            db.SaveChanges();
                        }
                        foreach (var item in collection.clinicianPortfolios)
                        {
                            ClinicianPortfolioEntity entity1 = new ClinicianPortfolioEntity
                            {
                                PortfolioId = item.PortfolioId,
                                UserId = collection.UserId,
                            };
                            db.ClinicianPortfolio.Add(entity1);
                        }
                    }
                    // Commits the edited user fields and the newly added portfolio rows together.
                    // The removal of the old rows was already committed just above.
                    db.SaveChanges();
                }
                return new Ret
                {
                    status = true,
                    message = msg
                };

            }
            catch (Exception e)
            {
                // Only e.Message is logged, so the stack trace and inner exceptions are lost.
                Log.Information("Save User at " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }

        /// <summary>
        /// Self-registration for patients. It runs the same duplicate checks as Save but without
        /// excluding a user id, because the account does not exist yet.
        /// </summary>
        public Ret RegisterPatient(RegisterPatientEntity entity)
        {
            try
            {
                UserEntity user = null;
                string message = "";
                if (!string.IsNullOrEmpty(entity.Email))
                {

                    // As in Save, "InActive" accounts do not block reuse of their email or mobile.
                    user = db.Users.Where(x => (x.Email == entity.Email && x.Status != "InActive")).FirstOrDefault();
                    if (user != null)
                    {
                        return new Ret
                        {
                            status = false,
                            message = "User already exist with this email."
                        };
                    }

                }
                if (!string.IsNullOrEmpty(entity.Mobile))
                {

                    user = db.Users.Where(x => (x.Mobile == entity.Mobile && x.Status != "InActive")).FirstOrDefault();
                    if (user != null)
                    {
                        return new Ret
                        {
                            status = false,
                            message = "User already exist with this mobile."
                        };
                    }

                }

                // Takes the first three characters of the name, or the whole name if it is
                // shorter. Spaces are removed after cutting, so "Al B" becomes "AL" rather than
                // three letters.
                var username = entity.UserName.Length >= 3 ? entity.UserName.Substring(0, 3) : entity.UserName;
                var dob = DateTime.Parse(entity.DOB);
                Random random = new Random();
                var randomNumber = random.Next(100, 1000);
                // Worked example: name "Sam Lee" and DOB "1990-04-12" give "SAM" + "199004" + a
                // random number from 100 to 999, e.g. "SAM199004517". A DOB that DateTime.Parse
                // cannot read throws here, before anything is inserted.
                var PatientMRN = username.Replace(" ", "").ToUpper() + dob.ToString("yyyyMM") + randomNumber.ToString();

                // Only a zero UserId creates records. Any other value skips all inserts and
                // messages and still reaches the success return.
                if (entity.UserId == 0)
                {
                    UserEntity entity1 = new UserEntity();
                    entity1.UserName = entity.UserName;
                    entity1.Password = CommonLogic.Encrypt(entity.Password);
                    entity1.Email = entity.Email;
                    entity1.Mobile = entity.Mobile;
                    entity1.DOB = entity.DOB;
                    entity1.RoleId = entity.RoleId;
                    entity1.Status = "Active";
                    entity1.CreatedDate = DateTime.Now;
                    entity1.UpdatedDate = DateTime.Now;
                    db.Users.Add(entity1);
                    // Committed before the following steps so that entity1.UserId can be used for
                    // the patient details row, the external customer and the notification.
                    db.SaveChanges();

                    // Commits its own row straight away. If a later step throws, the user and
                    // patient rows stay saved even though the caller is told the save failed.
                    InsertPatientDetails(entity1.UserId, entity.NationalId, PatientMRN);
                    // Registers the patient as a customer in the external books service, keyed by
                    // the new UserId.
                    var zohoBooks = new ZohoBooksOAuthClient();
                    var customer1 = new PatientEntity();
                    customer1.UserName = entity.UserName;
                    customer1.NationalId = entity.NationalId;
                    customer1.Email = entity.Email;
                    customer1.Mobile = entity.Mobile;
                    customer1.UserId = entity1.UserId;
                    zohoBooks.CreateCustomer(customer1);
                    var next_line = "\n";
                    string msgbody1 = $"تم تسجيلكم بنجاح  ضمن عائلة شركة الواحة للرعاية الصحية المنزلية  برقم.   No. {PatientMRN} {next_line} نتمى لكم دوام الصحة والعافية  {next_line} للاطلاع على الخدمات الصحية ارجو الضغط على الرابط الاتي https://homecare.example {next_line}{next_line}";
                    string msgbody2 = $"You have been successfully registered within the Renvovan Home Health Care family, with No. {PatientMRN} {next_line} We wish you good health and wellness {next_line} To view health services, please click on the following link {next_line} https://homecare.example";
                    string Email = entity.Email;
                    string Mobile = entity.Mobile;
                    if (Email != null && Email != "")
                    {
                        // The email and WhatsApp texts both contain the Arabic message followed by
                        // the English one. The address is decoded the same way as in Save.
                        Thread email = new Thread(delegate () { this.sendemail(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(Email)), entity.RoleId == 5 ? "Patient Portal Access" : "User Registration", msgbody1 + msgbody2); });
                        email.Priority = ThreadPriority.Highest; email.Start();
                    }

                    SaveNotifications("Patient Registration", "Your profile is created successfully", "New profile is created with user name : " + entity.UserName, entity1.UserId, "");


                    CommonLogic common = new CommonLogic();
                    ConfigKeyInfo configData = common.getConfigValues();

                    if (!string.IsNullOrEmpty(Mobile))
                    {
                        // Unlike Save, only one WhatsApp message is sent, because it already joins
                        // both languages.
                        WhatsappModel.SendToWhatsapp((Mobile == null ? "" : CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(Mobile))), msgbody1 + msgbody2);
                    }

                }
                // The success text is fixed and is returned for both the create path and the
                // non-zero UserId path.
                return new Ret
                {
                    status = true,
                    message = "User Registered Successfully"
                };


            }
            catch (Exception e)
            {
                Log.Information("Register Patient at " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }
        /// <summary>
        /// PatientId holds the user's UserId. That link is what the left joins in GetById and
        /// GetAll match on. AddedBy is always 0 here.
        /// </summary>
        private void InsertPatientDetails(int userId, string nationalId, string PatientMRN)
        {
            PatientDetails entity = new PatientDetails
            {
                PatientId = userId,
                NationalId = nationalId,
                PatientMRN = PatientMRN,
                AddedBy = 0,
                CreatedDate = DateTime.Now,
                UpdatedDate = DateTime.Now
            };
            db.PatientDetails.Add(entity);
            db.SaveChanges();
        }
        /// <summary>
        /// Each notification is committed immediately. Content is the user-facing text and
        /// AdminContent is the text meant for administrators.
        /// </summary>
        private void SaveNotifications(string type, string content, string adminContent, int UserId, string Path)
        {
            NotificationsEntity noti = new NotificationsEntity();
            noti.Type = type;
            noti.Content = content;
            noti.AdminContent = adminContent;
            noti.UserId = UserId;
            noti.FilePath = Path;
            noti.CreatedDate = DateTime.Now;
            db.Notifications.Add(noti);
            db.SaveChanges();
        }

        /// <summary>
        /// Writes an uploaded file to the given path and returns false instead of throwing on any
        /// error.
        /// </summary>
        public bool upload(IFormFile FacilityImage, string filename, bool isUpdate = false)
        {
            try
            {
                if (isUpdate)
                {
                    // With isUpdate set, every file in the target folder that shares the base name
                    // is removed first, whatever its extension. For example, uploading "photo.jpg"
                    // deletes an existing "photo.png".
                    string filenamewithoutext = Path.GetFileNameWithoutExtension(filename);
                    DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetFullPath(filename)).Parent;
                    // The pattern is the base name plus ".*", so only files whose name before the
                    // extension matches exactly are removed.
                    FileInfo[] filesInDir = directoryInfo.GetFiles(filenamewithoutext + ".*");
                    if (filesInDir.Length > 0)
                        foreach (FileInfo foundFile in filesInDir)
                        {
                            File.Delete(foundFile.FullName);
                        }
                }
                // File.Create overwrites a file that already has the same full name.
                using (var fileStream = File.Create(filename))
                {
                    FacilityImage.CopyTo(fileStream);
                    fileStream.Flush();
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Information("Delete Schedule at " + DateTime.Now.ToString() + " message " + e.Message);
                return false;
            }
        }
        //get user data by id
        public Ret GetById(int id)
        {
            try
            {
                // Left join from Users to PatientDetails. The key is cast to int? to match the
                // nullable PatientId. DefaultIfEmpty keeps users without a patient row, and their
                // PatientMRN and ZohoReferenceId come back null. The id filter is applied after
                // the join, so if a user has several patient rows, only the first is returned.
                // Password is not projected.
                var data = db.Users
                .GroupJoin(db.PatientDetails,
            a => (int?)a.UserId,
            b => b.PatientId,
             (a, lg1) => new
             {
                 a,
                 lg1
             })
            .SelectMany(
             joined => joined.lg1.DefaultIfEmpty(),
             (joined, x) => new
             {
                 UserId = joined.a.UserId,
                 Email = joined.a.Email,
                 Mobile = joined.a.Mobile,
                 DOB = joined.a.DOB,
                 RoleId = joined.a.RoleId,
                 Status = joined.a.Status,
                 CreatedDate = joined.a.CreatedDate,
                 UpdatedDate = joined.a.UpdatedDate,
                 AddedBy = joined.a.AddedBy,
                 TermsCondStatus = joined.a.TermsCondStatus,
                 CredStatus = joined.a.CredStatus,
                 Image = joined.a.Image,
                 Gender = joined.a.Gender,
                 IsPasswordChange = joined.a.IsPasswordChange,
                 UpdatedBy = joined.a.UpdatedBy,
                 UserName = joined.a.UserName,
                 PatientMRN = x.PatientMRN,
                 ZohoReferenceId = x.ZohoReferenceId
             })
            .FirstOrDefault(x => x.UserId == id);
                // A missing id still returns status true, with an empty object as data.
                // FetchMessage receives the null so it can choose the message.
                return new Ret
                {
                    status = true,
                    message = FetchMessage(data, "User"),
                    data = (data == null) ? new { } : (object)data,
                };
            }
            catch (Exception e)
            {
                Log.Information("GetById User at " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }
        //get all users
        public Ret GetAll()
        {
            try
            {
                // Same left join as GetById, adding NationalId and a family flag. isFamilyMember
                // is 1 only when FamilyHeadId is set and greater than 0. Users whose Status is
                // "Deleted" are dropped, but "InActive" ones are kept. Results are sorted by
                // UserName.
                var data = db.Users
                .GroupJoin(db.PatientDetails,
            a => (int?)a.UserId,
            b => b.PatientId,
             (a, lg1) => new
             {
                 a,
                 lg1
             })
            .SelectMany(
             joined => joined.lg1.DefaultIfEmpty(),
             (joined, x) => new
             {
                 UserId = joined.a.UserId,
                 UserName = joined.a.UserName,
                 DOB = joined.a.DOB,
                 Email = joined.a.Email,
                 Gender = joined.a.Gender,
                 Mobile = joined.a.Mobile,
                 Status = joined.a.Status,
                 CredStatus = joined.a.CredStatus,
                 Image = joined.a.Image,
                 RoleId = joined.a.RoleId,
                 TermsCondStatus = joined.a.TermsCondStatus,

                 NationalId = x.NationalId,
                 PatientMRN = x.PatientMRN,
                 ZohoReferenceId = x.ZohoReferenceId,
                 isFamilyMember = x.FamilyHeadId != null && x.FamilyHeadId > 0 ? 1 : 0

             })
             .Where(x => x.Status != "Deleted")
             .OrderBy(x => x.UserName)
             .ToList();

                // Portfolio links for all users are loaded in one query, not per user, and the
                // caller matches them to the list above by UserId. The inner joins drop links
                // whose user or portfolio row is missing.
                var portfolio = db.ClinicianPortfolio
                    .Join(db.Users, a => a.UserId, b => (int?)b.UserId, (a, b) => new { a, b })
                    .Join(db.Portfolio, a => a.a.PortfolioId, c => c.PortfolioId, (a, c) => new { a, c })
                     .Select(a => new
                     {
                         a.a.a.UserId,
                         a.a.a.PortfolioId,
                         a.c.PortfolioName
                     })
                    .ToList();

                // The response has two arrays: a holds the users and b holds the portfolio links.
                return new Ret
                {
                    status = true,
                    message = FetchMessage(data, "User"),
                    data = new { a = data, b = portfolio }
                };

            }
            catch (Exception e)
            {
                Log.Information("getall User at " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Builds the HTML credential email. Lines are separated with &lt;br /&gt; tags, the
        /// username is the decrypted email, and the plain password is included.
        /// </summary>
        private string MailContent(string UserName, string Email, string Password)
        {
            CommonLogic common = new CommonLogic();
            ConfigKeyInfo configData = common.getConfigValues();
            var msg = "";
            var br = "<br />";
            msg += "Dear " + UserName + "," + br;
            msg += br;
            msg += "Your profile is created with following credentials:" + br;
            // Email arrives in its stored encoded form and is decrypted here. A value that is not
            // valid Base64 throws, and that exception reaches the caller's catch.
            msg += "username: " + CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(Email)) + br;
            msg += "password: " + Password + br;
            msg += "Please click on the below link to to login to the portal:" + br;
            msg += "Link: " + configData.HOME_URL + br + br;
            msg += br;
            msg += "Auto Generated Email" + br;
            msg += "Renvovan" + br;
            return msg;
        }

        /// <summary>
        /// HTML welcome text with only the name and the configured HOME_URL, without credentials.
        /// </summary>
        private string MailContentForPatientRegister(string UserName)
        {
            CommonLogic common = new CommonLogic();
            ConfigKeyInfo configData = common.getConfigValues();
            var msg = "";
            var br = "<br />";
            msg += "Dear " + UserName + "," + br;
            msg += br;
            msg += "Your profile is created successfully." + br;
            msg += "Please click on the below link to to login to the portal or login with mobile app:" + br;
            msg += "Link: " + configData.HOME_URL + br + br;
            msg += br;
            msg += "Auto Generated Email" + br;
            msg += "Renvovan" + br;
            return msg;
        }

        /// <summary>
        /// Runs on the threads started in Save and RegisterPatient. Catching everything matters
        /// there, because in .NET an unhandled exception on such a thread ends the whole process.
        /// </summary>
        private void sendemail(string to, string subject, string body)
        {
            try
            {
                SendMail sendemail = new SendMail();
                // The empty strings fill the other parameters of SendEmailWithTemplate.
                sendemail.SendEmailWithTemplate(to, "", subject, body, "", "");
            }
            catch (Exception e)
            {
                Log.Information("sendmail appointment at " + DateTime.Now.ToString() + " message " + e.Message);

            }
        }

        /// <summary>
        /// Stores the given terms-and-conditions value as-is on the user.
        /// </summary>
        public Ret UpdateTermsCondStatus(TermsConditionStatus userentity)
        {
            try
            {
                var user = db.Users.Where(x => (x.UserId == userentity.UserId)).FirstOrDefault();
                user.TermsCondStatus = userentity.TermsCondStatus;
                db.SaveChanges();

                // The reply echoes the stored value in lower case. For example, "Accepted" gives
                // "You accepted terms and conditions". A null value throws here after the save has
                // already been committed.
                return new Ret
                {
                    status = true,
                    message = "You " + userentity.TermsCondStatus.ToLower() + " terms and conditions"
                };

            }
            catch (Exception e)
            {
                Log.Information(" Error " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }

        /// <summary>
        /// Validates and stores a profile image, then records its file name on the user. If no
        /// image is sent, the user's existing Image is kept and success is still returned.
        /// </summary>
        public Ret AddProfilePhoto(ProfilePhoto profilephoto)
        {
            try
            {
                CommonLogic common = new CommonLogic();
                string filename = "";
                bool resut;
                string extension = "";
                if (profilephoto.Image != null)
                {
                    extension = Path.GetExtension(profilephoto.Image.FileName.ToString());
                    // Rejected types return before any folder or file is created.
                    if (!ImageExtensions.Contains(extension.ToLower()))
                        return new Ret { status = false, message = "Only images (" + string.Join(", ", ImageExtensions) + ") can be a profile photo." };
                    if (!Directory.Exists(Path.GetFullPath("Uploads/User/")))
                    {
                        Directory.CreateDirectory(Path.GetFullPath("Uploads/User/"));
                    }

                    // Worked example: "me.PNG" for Id 42 gives "me_User42", and the stored name
                    // becomes "me_User42.PNG". The extension keeps its original case. Uploading a
                    // new image with the same name and extension replaces the old file.
                    filename = Path.GetFileNameWithoutExtension(profilephoto.Image.FileName.ToString()) + "_User" + profilephoto.Id.ToString();

                    var filepath = Path.GetFullPath("Uploads/User/" + filename + extension)
                   .Replace(@"~\", "");
                    // Uses CommonLogic.upload with isUpdate false, so older photos with other
                    // extensions are left on disk.
                    resut = common.upload(profilephoto.Image, filepath, false);
                    if (!resut) return new Ret { status = false, message = FailedSaveMessage() };
                }
                // An unknown Id gives null, and the next line throws. The file written above stays
                // on disk even though the call fails.
                var data = db.Users.Where(x => x.UserId == profilephoto.Id).FirstOrDefault();
                // Only the file name is stored, without the folder. GetProfilePhoto adds the
                // "Uploads/User/" folder back.
                data.Image = profilephoto.Image != null ? filename + extension.ToString() : data.Image;
                db.SaveChanges();
                return new Ret
                {
                    status = true,
                    message = "Profile photo uploaded successfully",
                    data = data.Image
                };

            }
            catch (Exception e)
            {
                Log.Information(" Error " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }

        /// <summary>
        /// Returns the absolute disk path of the user's photo, resolved against the process's
        /// current directory.
        /// </summary>
        public Ret GetProfilePhoto(int Id)
        {
            try
            {
                var data = db.Users.Where(x => x.UserId == Id).SingleOrDefault();
                if (data != null)
                {
                    // Whether the file exists is not checked. If Image is null, the result is just
                    // the folder path.
                    var path_db = Path.GetFullPath("Uploads/User/" + data.Image).Replace(@"~\", "");

                    return new Ret
                    {
                        status = true,
                        data = path_db,
                        message = "data found.",
                    };
                }
                else
                {
                    return new Ret
                    {
                        status = false,
                        message = "No data found."
                    };
                }

            }
            catch (Exception e)
            {
                Log.Information("GetTermsConditions ConfigModel at " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };

            }
        }

        /// <summary>
        /// Saves a document for WhatsApp under its original file name, with no type restriction.
        /// </summary>
        public Ret UploadWhatsappDocs(WhatsappDocs profilephoto)
        {
            try
            {
                CommonLogic common = new CommonLogic();
                string filename = "";
                string extension = "";
                string path_db = "";
                bool resut;
                if (profilephoto.Document != null)
                {
                    extension = Path.GetExtension(profilephoto.Document.FileName.ToString());
                    if (!Directory.Exists(Path.GetFullPath("Uploads/Whatsapp/")))
                    {
                        Directory.CreateDirectory(Path.GetFullPath("Uploads/Whatsapp/"));
                    }

                    // No id or suffix is added, so two uploads with the same name end up at the
                    // same path.
                    filename = Path.GetFileNameWithoutExtension(profilephoto.Document.FileName.ToString());
                    var filepath_db = Path.GetFullPath(@"Uploads/Whatsapp/" + filename + extension)
                   .Replace(@"~\", "");
                    path_db = Path.GetFullPath(@"Uploads/Whatsapp/")
                   .Replace(@"~\", "");
                    resut = common.upload(profilephoto.Document, filepath_db, false);
                    if (!resut) return new Ret { status = false, message = FailedSaveMessage() };
                }
                // With no document, the call still succeeds and path and name are both empty. The
                // folder path and the file name are returned separately.
                return new Ret
                {
                    status = true,
                    message = SaveSuccessMessage(1, "Profile Photo"),
                    data = new
                    {
                        path = path_db,
                        name = filename + extension
                    }
                };

            }
            catch (Exception e)
            {
                Log.Information(" Error " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }

        /// <summary>
        /// Changes only the name, date of birth and gender. Email, mobile and role can be changed
        /// only through Save.
        /// </summary>
        public Ret UpdateUserProfile(UserProfileEntity entity)
        {
            try
            {
                var user = db.Users.Where(x => (x.UserId == entity.UserId)).FirstOrDefault();
                user.UserName = entity.UserName;
                user.DOB = entity.DOB;
                user.Gender = entity.Gender;

                db.SaveChanges();
                return new Ret
                {
                    status = true,
                    message = SaveSuccessMessage(entity.UserId, "Profile")
                };
            }
            catch (Exception e)
            {
                Log.Information(" Error " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }
        /// <summary>
        /// HTML acknowledgement text for a received enquiry. The configuration values it loads are
        /// not used in the text.
        /// </summary>
        private string MailContentForEnquiry(string PatientName)
        {
            CommonLogic common = new CommonLogic();
            ConfigKeyInfo configData = common.getConfigValues();
            var msg = "";
            var br = "<br />";
            msg += "Dear " + PatientName + "," + br;
            msg += br;
            msg += "We have received your query" + br;
            msg += "Our Team will get back to you soon." + br;
            msg += br;
            msg += "Auto Generated Email" + br;
            msg += "Renvovan" + br;
            return msg;
        }
        /// <summary>
        /// Soft delete: the row stays in the table but is marked "Deleted". GetAll then leaves it
        /// out, while GetById still returns it.
        /// </summary>
        public Ret UpdateStatus(int Id, JwtStatus jwData)
        {
            try
            {
                var data = db.Users.Where(x => x.UserId == Id).FirstOrDefault();
                if (data != null)
                {

                    // UpdatedBy comes from the caller's token, so the change is recorded against
                    // whoever made the request.
                    data.Status = "Deleted";
                    data.UpdatedBy = jwData.UserId;
                    data.UpdatedDate = DateTime.Now;
                    db.SaveChanges();

                }
                return new Ret
                {
                    status = data != null,
                    message = data != null ? "User Deleted Successfully." : NoDataMessage(),
                };

            }
            catch (Exception e)
            {
                Log.Information("Delete User at " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Sets any status string the caller passes. Passing "Deleted" has the same effect as
        /// UpdateStatus.
        /// </summary>
        public Ret UpdateUserStatus(int Id, string Status, JwtStatus jwData)
        {
            try
            {
                var data = db.Users.Where(x => x.UserId == Id).FirstOrDefault();
                if (data != null)
                {

                    data.Status = Status;
                    data.UpdatedBy = jwData.UserId;
                    data.UpdatedDate = DateTime.Now;
                    db.SaveChanges();

                }
                // Status is true whether or not a user with that Id was found. Only an exception
                // produces false.
                return new Ret
                {
                    status = true,
                    message = UpdateStatusMessage("User"),
                };

            }
            catch (Exception e)
            {
                Log.Information("Update User Status at " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Lists the portfolios linked to the calling user, taken from the token. No id is passed
        /// in.
        /// </summary>
        public Ret GetClinicianPortfolio(JwtStatus jwData)
        {
            try
            {
                // Rows with a null OrderBy are placed last, and the rest are sorted ascending by
                // OrderBy. For example, values 2, null, 1 come out as 1, 2, null. Both the Arabic
                // and the English portfolio names are returned.
                var data = db.ClinicianPortfolio
                    .Join(db.Users, a => a.UserId, b => b.UserId, (a, b) => new { a, b })
                    .Join(db.Portfolio, a => a.a.PortfolioId, c => c.PortfolioId, (a, c) => new { a, c })
                    .Select(a => new
                    {
                        a.a.a.UserId,
                        a.a.a.PortfolioId,
                        a.c.PortfolioName,
                        a.c.ArabicPortfolioName,
                        a.c.OrderBy

                    })
                    .Where(x => x.UserId == jwData.UserId)
                    .OrderBy(x => x.OrderBy == null ? 1 : 0)
                    .ThenBy(s => s.OrderBy)
                    .ToList();

                return new Ret
                {
                    status = true,
                    message = FetchMessage(data, "Clinician Portfolion"),
                    data = data
                };

            }
            catch (Exception e)
            {
                Log.Information("Get Clinician Portfolio at " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }
    }
}
