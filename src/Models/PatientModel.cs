/*
 * Stores and reads patient records through one shared Entity Framework context. The records cover
 * user accounts, patient detail rows, addresses, vitals, education uploads, notes and
 * family-member links. PatientSave and SavePatientFamilyMembers first reject an email or mobile
 * already held by another non-deleted user. They then write the user row and save it, so its
 * generated key can serve as PatientId for the detail and address rows. New registrations send
 * messages by email on background threads and through WhatsappModel, and record a notification
 * row. Every public method catches all exceptions, logs the message and returns a Ret with status
 * false.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Helpers.JWT;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using Microsoft.Data.SqlClient;

namespace DORNEVIO.Models
{
    /// <summary>
    /// The message helpers called without qualification, such as SaveSuccessMessage, FetchMessage,
    /// NoDataMessage, FailedSaveMessage and MailSentMessage, are inherited from MasterModel. Every
    /// public method returns a Ret whose status, message and data fields carry the outcome to the
    /// caller.
    /// </summary>
    public class PatientModel : MasterModel
    {
        /// <summary>
        /// One context is created per PatientModel instance, and every method here uses it.
        /// Entities added or changed by one step stay tracked until the next SaveChanges on this
        /// same context, so calls made through one instance share pending changes.
        /// </summary>
        private DornevioDbContext db = new DornevioDbContext();
        /// <summary>
        /// Used only by PatientSave: a new patient triggers CreateCustomer, and an update of a
        /// patient that already has detail rows triggers UpdateCustomer with the stored reference
        /// id.
        /// </summary>
        ZohoBooksOAuthClient zohoBooks = new ZohoBooksOAuthClient();
        /// <summary>
        /// Creates a patient when entity.UserId is 0, otherwise updates that user. On create it
        /// returns the saved user row as data, and only the create path (flag 0) sends credentials
        /// and writes a notification. Database writes are split over several SaveChanges calls with
        /// no transaction around them, so an exception part way through leaves the earlier saves in
        /// place.
        /// </summary>
        public Ret PatientSave(PatientEntity entity, JwtStatus jwtData)
        {
            try
            {
                int flag = 0;
                int uId;
                string message = "";
                object user = null;

                // Email and mobile are compared as stored, encrypted and Base64 (they are decoded
                // with DecryptStringFromBytes before sending). A match held by this same UserId is
                // ignored, so an update may keep its own values. Users with status "Deleted" never
                // block.
                if (!string.IsNullOrEmpty(entity.Email))
                {
                    user = db.Users.Where(x => x.Email == entity.Email && x.Status != "Deleted" && x.UserId != entity.UserId).FirstOrDefault();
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
                    user = db.Users.Where(x => x.Mobile == entity.Mobile && x.Status != "Deleted" && x.UserId != entity.UserId).FirstOrDefault();
                    if (user != null)
                    {
                        return new Ret
                        {
                            status = false,
                            message = "User already exist with this mobile."
                        };
                    }
                }

                // Builds the MRN from up to three name characters with spaces removed and
                // upper-cased, then the birth year and month, then a random number from 100 to
                // 999. For example, "Al Sami" born in May 1990 with 427 drawn gives "Al " → "AL" →
                // "AL199005427". A null UserName or an unparsable DOB throws and ends in the
                // catch.
                var name = entity.UserName.Length >= 3
                ? entity.UserName.Substring(0, 3)
                : entity.UserName;
                DateTime dob = DateTime.Parse(entity.DOB);
                Random rnd = new Random();
                int num = rnd.Next(100, 1000);

                var patientMRN = name.Replace(" ", "").ToUpper() + dob.ToString("yyyyMM") + num.ToString();


                // A new password is drawn on every call. Only the create path stores it
                // (encrypted) and puts the plain value in the messages sent below.
                string password = CommonLogic.NewPassword();
                if (entity.UserId == 0)
                {
                    UserEntity userEntity = new UserEntity();
                    userEntity.UserName = entity.UserName;
                    userEntity.Email = entity.Email;
                    userEntity.Gender = entity.Gender;
                    userEntity.Password = CommonLogic.Encrypt(password);
                    userEntity.Mobile = entity.Mobile;
                    userEntity.DOB = entity.DOB;
                    userEntity.RoleId = entity.RoleId;
                    userEntity.Status = "Active";
                    userEntity.CreatedDate = DateTime.Now;
                    userEntity.AddedBy = jwtData.UserId;
                    userEntity.alternateMobileNumber = entity.alternateMobileNumber;
                    var userdbValue = db.Users.Add(userEntity);
                    // Saving here makes EF fill in the generated userEntity.UserId. The detail and
                    // address rows written next use that value as PatientId.
                    db.SaveChanges();
                    int FamilyHeadId = 0;
                    uId = userEntity.UserId;
                    if (userdbValue != null)
                    {
                        InsertPatientDetails(entity, userEntity.UserId, jwtData.UserId, patientMRN, FamilyHeadId);
                        if (entity.PatientAddress != null)
                            InsertPatientAddress(entity.PatientAddress, userEntity.UserId);
                        // Commits the detail and address rows that the two Insert helpers only
                        // added to the context.
                        db.SaveChanges();
                        // The new id is written back to the incoming entity before CreateCustomer,
                        // so the customer call sees the saved user's id.
                        entity.UserId = userEntity.UserId;
                        zohoBooks.CreateCustomer(entity);
                    }
                    flag = 0;
                }
                else
                {
                    // The update path assumes the user exists. A null result throws on the next
                    // line and the catch returns the failure message.
                    UserEntity res = db.Users.Where(x => x.UserId == entity.UserId).FirstOrDefault();

                    res.UserName = entity.UserName;
                    res.Email = entity.Email;
                    res.Gender = entity.Gender;
                    res.Mobile = entity.Mobile;
                    res.DOB = entity.DOB;
                    res.RoleId = 5;
                    res.UpdatedDate = DateTime.Now;
                    res.AddedBy = jwtData.UserId;
                    res.alternateMobileNumber = entity.alternateMobileNumber;

                    var patientMRN1 = patientMRN;
                    int FamilyHeadId = 0;
                    // Detail rows are replaced rather than edited. The existing MRN and
                    // FamilyHeadId are read first, so the re-inserted row keeps them. The freshly
                    // generated MRN is used only when the old one is null or no row exists.
                    PatientDetails patientdeatils = db.PatientDetails.Where(x => x.PatientId == entity.UserId).FirstOrDefault();
                    if (patientdeatils != null)
                    {
                        patientMRN1 = patientdeatils.PatientMRN ?? patientMRN;
                        FamilyHeadId = Convert.ToInt32(patientdeatils.FamilyHeadId);
                        db.PatientDetails.RemoveRange(patientdeatils);
                        db.SaveChanges();
                        // The reference id is copied from the removed row onto the entity. That
                        // lets UpdateCustomer use it, and lets InsertPatientDetails write it into
                        // the replacement row.
                        entity.ZohoReferenceId = patientdeatils.ZohoReferenceId;
                        zohoBooks.UpdateCustomer(entity);
                    }
                    // ToList never returns null, so the removal always runs. An empty list removes
                    // nothing. Because the deletion is saved before InsertPatientAddress runs,
                    // that helper finds no row and adds a new one.
                    List<PatientAddressEntity> pateintAddress = db.PatientAddress.Where(x => x.PatientId == entity.UserId).ToList();
                    if (pateintAddress != null)
                    {
                        db.PatientAddress.RemoveRange(pateintAddress);
                        db.SaveChanges();
                    }

                    InsertPatientDetails(entity, entity.UserId, jwtData.UserId, patientMRN1, FamilyHeadId);
                    if (entity.PatientAddress != null)
                        InsertPatientAddress(entity.PatientAddress, res.UserId);
                    flag = 1;

                    db.SaveChanges();
                    uId = res.UserId;
                }


                // The user is read back by id so the returned data and the messages below reflect
                // the saved values.
                UserEntity res1 = db.Users.Where(x => x.UserId == uId).FirstOrDefault();

                // A family head's email and mobiles are looked up so that notices also reach the
                // head. If no detail row is found, Isfamily is null and the check throws into the
                // catch.
                PatientDetails Isfamily = db.PatientDetails.Where(x => x.PatientId == res1.UserId).FirstOrDefault();
                string parentMobile = "";
                string ParentEmail = "";
                string parentAlternateMobile = "";
                if (Isfamily.FamilyHeadId != null && Isfamily.FamilyHeadId > 0)
                {
                    UserEntity familyHead = db.Users.Where(x => x.UserId == Isfamily.FamilyHeadId).FirstOrDefault();
                    ParentEmail = familyHead.Email;
                    parentMobile = familyHead.Mobile;
                    parentAlternateMobile = familyHead.alternateMobileNumber;
                }


                var email = res1.Email;
                var mobile = res1.Mobile;
                var alternateMobile = res1.alternateMobileNumber;
                // flag is 0 only on the create path, so updates return without sending anything.
                if (flag == 0)
                {
                    if (email != null && email != "")
                    {
                        var body = MailContent(res1.UserName, email, password);
                        string subject = "Patient Portal Access: ";
                        // The address is decrypted from its stored Base64 form only inside the
                        // thread. Sending runs off the request thread, so the response does not
                        // wait on mail delivery. sendemail logs its own failures, so a send error
                        // never reaches this method.
                        Thread t = new Thread(() => sendemail(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(email)), subject, body));
                        t.Priority = ThreadPriority.Highest;
                        t.Start();
                    }

                    if (ParentEmail != null && ParentEmail != "")
                    {
                        if (email != null && email != "")
                        {
                            var body = MailContent(res1.UserName, email, password);
                            string subject = "Patient Portal Access: ";
                            // Uses the same body built for the patient, carrying the patient's
                            // username and password, and sends it to the family head's decrypted
                            // address.
                            Thread t = new Thread(() => sendemail(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(ParentEmail)), subject, body));
                            t.Priority = ThreadPriority.Highest;
                            t.Start();
                        }

                    }
                    CommonLogic cmL = new CommonLogic();
                    ConfigKeyInfo cfgKeys = cmL.getConfigValues();
                    // Plain-text variant of MailContent for chat and notification use, with
                    // newline breaks instead of HTML. The username shown is the decrypted email,
                    // or the decrypted mobile when email is null.
                    string content = "Dear " + res1.UserName + ","
                   + "\nYour profile is created with following credentials: \nusername: " + CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(email == null ? mobile : email)) + "\npassword: " + password + "\nPlease click on the below link to login to the portal &update your profile details\nLink: " + cfgKeys.HOME_URL + " \nFrom Renvovan.";
                    // The patient-facing text goes in Content and a summary with the decrypted
                    // mobile goes in AdminContent. Both are saved at once by SaveNotifications.
                    SaveNotifications("Patient Registration", content, "New profile is created with patient name : "+res1.UserName + " and mobile no : "+ (res1.Mobile == null ? "" : CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(res1.Mobile))) + ".", uId);
                    if (!string.IsNullOrEmpty(mobile))
                    {
                        // Each number gets two messages: the original content, then the output of
                        // CommonLogic.TranslateText on it. These calls run in line, so their time
                        // and any exception count against this request.
                        WhatsappModel.SendToWhatsapp(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String((mobile == null ? "" : mobile))), content);
                        WhatsappModel.SendToWhatsapp(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String((mobile == null ? "" : mobile))), CommonLogic.TranslateText(content));
                    }

                    if (!string.IsNullOrEmpty(parentMobile))
                    {
                        WhatsappModel.SendToWhatsapp(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String((parentMobile == null ? "" : parentMobile))), content);
                        WhatsappModel.SendToWhatsapp(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String((parentMobile == null ? "" : parentMobile))), CommonLogic.TranslateText(content));
                    }
                    if (!string.IsNullOrEmpty(alternateMobile))
                    {
                        WhatsappModel.SendToWhatsapp(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(alternateMobile == null ? "" : alternateMobile)), content);
                        WhatsappModel.SendToWhatsapp(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(alternateMobile == null ? "" : alternateMobile)), CommonLogic.TranslateText(content));
                    }

                    if (!string.IsNullOrEmpty(parentAlternateMobile))
                    {
                        WhatsappModel.SendToWhatsapp(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String((parentAlternateMobile != null && parentAlternateMobile != "") ? parentAlternateMobile : "")), content);
                        WhatsappModel.SendToWhatsapp(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String((parentAlternateMobile != null && parentAlternateMobile != "") ? parentAlternateMobile : "")), CommonLogic.TranslateText(content));
                    }
                }
                // The message helper receives flag so it can tell a create (0) from an update (1).
                return new Ret
                {
                    status = true,
                    message = SaveSuccessMessage(flag, "Patient"),
                    data = res1
                };
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged. The caller receives the generic failure text whatever
                // the cause, including the duplicate-free but invalid-data cases above.
                Log.Information("Save Patient at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }

        }
        /// <summary>
        /// Adds one notification row for UserId and saves it at once. Because the context is
        /// shared, this SaveChanges also commits anything else pending on it.
        /// </summary>
        private void SaveNotifications(string type, string content, string adminContent, int UserId)
        {
            NotificationsEntity ne = new NotificationsEntity();
            ne.Type = type;
            ne.Content = content;
            ne.AdminContent = adminContent;
            ne.UserId = UserId;
            ne.CreatedDate = DateTime.Now;
            db.Notifications.Add(ne);
            db.SaveChanges();
        }

        /// <summary>
        /// Updates the patient's first address row if one exists, otherwise adds a new one. It does
        /// not call SaveChanges, so the caller must save. When several rows exist, only the first
        /// returned is updated.
        /// </summary>
        private void InsertPatientAddress(PatientAddressEntity patientAddress, int userId)
        {
            var pateintAddres = db.PatientAddress.Where(x => x.PatientId == userId).FirstOrDefault();
            if (pateintAddres != null)
            {
                pateintAddres.Address = patientAddress.Address;
                pateintAddres.Lat = patientAddress.Lat;
                pateintAddres.Lng = patientAddress.Lng;
                pateintAddres.AddressType = patientAddress.AddressType;
                pateintAddres.Cluster = patientAddress.Cluster;
                pateintAddres.NeighbourhoodDistrict = patientAddress.NeighbourhoodDistrict;
                pateintAddres.NationalAddress = patientAddress.NationalAddress;
                pateintAddres.PinCode = patientAddress.PinCode;
                pateintAddres.City = patientAddress.City;
            }
            else
            {
                PatientAddressEntity pAddress = new PatientAddressEntity();
                pAddress.PatientId = userId;
                pAddress.Address = patientAddress.Address;
                pAddress.Lat = patientAddress.Lat;
                pAddress.Lng = patientAddress.Lng;
                pAddress.AddressType = patientAddress.AddressType;
                pAddress.Cluster = patientAddress.Cluster;
                pAddress.NeighbourhoodDistrict = patientAddress.NeighbourhoodDistrict;
                pAddress.NationalAddress = patientAddress.NationalAddress;
                pAddress.PinCode = patientAddress.PinCode;
                pAddress.City = patientAddress.City;

                db.PatientAddress.Add(pAddress);
            }
        }

        /// <summary>
        /// Copies the profile fields from the PatientEntity into a new PatientDetails row. It only
        /// adds the row to the context, so the caller's SaveChanges writes it. FamilyHeadId is set
        /// only when positive and is otherwise left at the property's default.
        /// </summary>
        private void InsertPatientDetails(PatientEntity entity, int userId, int addedBy, string patientMRN, int FamilyHeadId)
        {
            PatientDetails pdetails = new PatientDetails();
            pdetails.PatientId = userId;
            pdetails.SSN = entity.SSN;
            pdetails.MaritalStatus = entity.MaritalStatus;
            pdetails.City = entity.City;
            pdetails.State = entity.State;
            pdetails.Zip = entity.Zip;
            pdetails.AddressType = entity.AddressType;
            pdetails.Address1 = entity.Address1;
            pdetails.Address2 = entity.Address2;
            pdetails.Country = entity.Country;
            pdetails.MotherName = entity.MotherName;
            pdetails.EmergencyContact = entity.EmergencyContact;
            pdetails.EmergencyPhone = entity.EmergencyPhone;
            pdetails.HomePhone = entity.HomePhone;
            pdetails.WorkPhone = entity.WorkPhone;
            pdetails.MobilePhone = entity.MobilePhone;
            pdetails.ContactEmail = entity.ContactEmail;
            pdetails.CreatedDate = DateTime.Now;
            pdetails.UpdatedDate = DateTime.Now;
            pdetails.AddedBy = addedBy;
            pdetails.NationalAddress = entity.NationalAddress;
            pdetails.Cluster = entity.Cluster;
            pdetails.NeighbourhodDistric = entity.NeighbourhodDistric;
            pdetails.PHC = entity.PHC;
            pdetails.UniqueFamilyIdentifier = entity.UniqueFamilyIdentifier;
            pdetails.EmployeementStatus = entity.EmployeementStatus;
            pdetails.Elgibility = entity.Elgibility;
            pdetails.HealthInsurance = entity.HealthInsurance;
            pdetails.LanguageKnown = entity.LanguageKnown;
            pdetails.Profession = entity.Profession;
            pdetails.EducationStatus = entity.EducationStatus;
            pdetails.Height = entity.Height;
            pdetails.Weight = entity.Weight;
            pdetails.LevelOfActivity = entity.LevelOfActivity;
            pdetails.EmpType = entity.EmpType;
            pdetails.NationalId = entity.NationalId;
            pdetails.HealthInfo = entity.HealthInfo;
            pdetails.InsuranceCompany = entity.InsuranceCompany;
            pdetails.Zip = entity.Zip;
            pdetails.PatientMRN = patientMRN;
            // Carries the reference id, which the update path of PatientSave copies onto the
            // entity, into the new row.
            pdetails.ZohoReferenceId = entity.ZohoReferenceId;
            if (FamilyHeadId > 0)
                pdetails.FamilyHeadId = FamilyHeadId;
            db.PatientDetails.Add(pdetails);
        }

        public Ret GetAllPatientinfo(int id)
        {
            try
            {
                SqlParameter userId = new SqlParameter("@UserId", id);
                var PatientInfo = db.PKG_GetPatientDetailsInfo.FromSqlRaw("exec PKG_GetPatientDetailsInfo @UserId", userId).ToList();
                var patientAddress = db.PatientAddress.Where(x => x.PatientId == id).FirstOrDefault();

                if (PatientInfo.Count == 0 || PatientInfo == null)
                {
                    return new Ret
                    {
                        status = true,
                        message = NoDataMessage(),
                        data = PatientInfo
                    };
                }

                return new Ret
                {
                    status = true,
                    message = FetchMessage(PatientInfo, "Patient Info"),
                    data = new
                    {
                        PatientInfo = PatientInfo,
                        patientAddress = patientAddress
                    }
                };
            }
            catch (Exception ex)
            {
                Log.Information("Get Patient info at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Lists users with RoleId 5, the role PatientSave's update path assigns. The filter
        /// excludes only status "InActive"; users with any other status, including "Deleted", are
        /// returned. ToList yields an empty list, not null, when nothing matches.
        /// </summary>
        public Ret GetAllPatient()
        {
            try
            {
                List<UserEntity> result = db.Users.Where(x => x.RoleId == 5 && x.Status != "InActive").ToList();
                if (result == null)
                {
                    return new Ret
                    {
                        status = false,
                        data = result,
                        message = "Failed to get data."
                    };
                }

                return new Ret
                {
                    status = true,
                    data = result,
                    message = "Data loded successfully."
                };
            }
            catch (Exception ex)
            {
                Log.Information("getall Patient at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }

        /// <summary>
        /// Resends login details for an existing user by decrypting the stored password. A missing
        /// user throws on the Email check and ends in the catch. The notification is written even
        /// when the user has no email.
        /// </summary>
        public Ret SendPatientRegistrationMail(int Id)
        {
            try
            {
                UserEntity userEnt = db.Users.Where(x => x.UserId == Id).FirstOrDefault();

                if (userEnt.Email != null && userEnt.Email != "")
                {
                    var body = MailContent(userEnt.UserName, userEnt.Email, CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(userEnt.Password)));
                    string subject = "Patient Portal Access: ";
                    Thread t = new Thread(() => sendemail(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(userEnt.Email)), subject, body));
                    t.Priority = ThreadPriority.Highest;
                    t.Start();
                }
                SaveNotifications("Patient Registration", "Your profile is created successfully & login credentials sent to your registered Email.", "New profile is created for " + userEnt.UserName + " and mobile no : "+ (userEnt.Mobile == null ? "" : CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(userEnt.Mobile))) + ".", Id);

                return new Ret
                {
                    status = true,
                    message = MailSentMessage()
                };
            }
            catch (Exception ex)
            {
                Log.Information("Send Patient Registration Mail at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }

        /// <summary>
        /// Builds the HTML credentials body, using "&lt;br /&gt;" as the line break. Email must be
        /// the stored encrypted Base64 value, because it is decrypted here for the username line.
        /// The login link comes from HOME_URL in the config values.
        /// </summary>
        private string MailContent(string UserName, string Email, string Password)
        {
            CommonLogic cmL = new CommonLogic();
            ConfigKeyInfo cfgKeys = cmL.getConfigValues();
            string msgbody = "";
            string br = "<br />";
            msgbody += "Dear " + UserName + "," + br;
            msgbody += br;
            msgbody += "Your profile is created with following credentials:" + br;
            msgbody += "username: " + CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(Email)) + br;
            msgbody += "password: " + Password + br;
            msgbody += "Please click on the below link to login to the portal & update your profile details" + br;
            msgbody += "Link: " + cfgKeys.HOME_URL + br + br;
            msgbody += br;
            msgbody += "Auto Generated Email" + br;
            msgbody += "Renvovan" + br;

            return msgbody;

        }

        /// <summary>
        /// Runs on the threads started above, so it swallows and logs every exception. An unhandled
        /// exception on such a thread would otherwise end the process. The empty strings fill
        /// SendEmailWithTemplate's other arguments.
        /// </summary>
        private void sendemail(String to, String subject, String body)
        {
            try
            {
                SendMail mail = new SendMail();
                mail.SendEmailWithTemplate(to, "", subject, body, "", "");

            }
            catch (Exception ex)
            {
                Log.Information("sendmail appointment at " + DateTime.Now.ToString() + " message " + ex.Message);
            }
        }
        /// <summary>
        /// Inserts the vitals entity exactly as received. Its key and PatientId come from the
        /// caller, and a database error surfaces as the no-data message.
        /// </summary>
        public Ret SavePatientVitals(PatientVitalsEntity entity)
        {
            try
            {
                db.PatientVitals.Add(entity);
                db.SaveChanges();

                return new Ret
                {
                    status = true,
                    message = SaveSuccessMessage(0, "Patient Vitals")
                };
            }
            catch (Exception ex)
            {
                Log.Information("Save Patient Vitals at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Returns a patient's vitals newest first, using the Id key as the order. The list is
        /// empty, never null, when none exist.
        /// </summary>
        public Ret GetPatientVitals(int Id)
        {
            try
            {
                List<PatientVitalsEntity> result = db.PatientVitals.Where(x => x.PatientId == Id).OrderByDescending(x => x.Id).ToList();

                return new Ret
                {
                    status = true,
                    message = FetchMessage(result, "Patient Vitals"),
                    data = result
                };
            }
            catch (Exception ex)
            {
                Log.Information("Get Patient Vitals at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// An id of 0 means insert and anything else means update of that id. The message is built
        /// before SaveChanges because EF writes the generated key into entity.PatientAddressId on
        /// insert. After the save, that key also lets the row be read back as data.
        /// </summary>
        public Ret SavePatientAddress(PatientAddressEntity entity)
        {
            try
            {
                var res = entity.PatientAddressId == 0 ? db.PatientAddress.Add(entity) : db.PatientAddress.Update(entity);
                var message = SaveSuccessMessage(entity.PatientAddressId, "Patient Address");
                db.SaveChanges();

                PatientAddressEntity inserted = db.PatientAddress.Where(x => x.PatientAddressId == entity.PatientAddressId).FirstOrDefault();

                return new Ret
                {
                    status = true,
                    message = message,
                    data = inserted
                };
            }
            catch (Exception ex)
            {
                Log.Information("Save Patient Address at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Saves an education entry for an appointment, with an optional uploaded file. The file
        /// name is the current time as 14 digits (yyyyMMddHHmmss) plus the upload's extension, for
        /// example 14 digits followed by ".pdf". Without a file, FileName is stored as null.
        /// </summary>
        public Ret SavePatientEducation(PatientEducationForm entityForm, JwtStatus jwData)
        {
            try
            {
                string fileName = DateTime.Now.ToString("yyyyMMddHHmmss");
                CommonLogic cmLogic = new CommonLogic();
                string message;

                string uploadMessage = "";

                PatientEducationEntity patientEducationEntity = new PatientEducationEntity();

                if (entityForm.UploadFile != null)
                {
                    string fileExtention = Path.GetExtension(entityForm.UploadFile.FileName.ToString());
                    fileName = fileName + fileExtention;
                    // Path.GetFullPath resolves against the process's current directory, so the
                    // folder sits under wherever the app is started from. It is created on first
                    // use.
                    if (!(Directory.Exists(Path.GetFullPath(@"Uploads/PatientEducation/"))))
                    {
                        System.IO.Directory.CreateDirectory(Path.GetFullPath(@"Uploads/PatientEducation/"));
                    }
                    string filePath = Path.GetFullPath("Uploads/PatientEducation/" + fileName).Replace("~\\", "");
                    bool result = cmLogic.upload(entityForm.UploadFile, filePath, false);
                    // A failed upload returns before any row is added, so no education record
                    // points at a missing file.
                    if (!result)
                    {
                        uploadMessage = "Failed to upload image.";
                        return new Ret { status = false, message = uploadMessage };
                    }
                }
                else
                    fileName = null;
                patientEducationEntity.Description = entityForm.Description;
                patientEducationEntity.AppointmentId = entityForm.AppointmentId;
                patientEducationEntity.FileName = fileName;
                patientEducationEntity.AddedBy = jwData.UserId;
                patientEducationEntity.CreatedDate = DateTime.Now;

                db.PatientEducation.Add(patientEducationEntity);
                message = SaveSuccessMessage(entityForm.Id, "Patient Education");
                db.SaveChanges();

                return new Ret
                {
                    status = true,
                    message = message
                };
            }

            catch (Exception ex)
            {
                Log.Information("Save Facility at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }

        /// <summary>
        /// Despite the parameter name, Id is matched against AppointmentId. ToList returns an empty
        /// list rather than null when nothing matches.
        /// </summary>
        public Ret GetPatientEducation(int Id)
        {
            try
            {
                List<PatientEducationEntity> result = db.PatientEducation.Where(x => x.AppointmentId == Id).ToList();
                if (result == null)
                {
                    return new Ret
                    {
                        status = false,
                        data = result,
                        message = "Failed to get data."
                    };
                }

                return new Ret
                {
                    status = true,
                    data = result,
                    message = "Data loded successfully."
                };
            }
            catch (Exception ex)
            {
                Log.Information("getall Patient at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }

        /// <summary>
        /// The current user is always set as AddedBy, but on an update the property is flagged
        /// unmodified. The stored creator therefore survives edits by someone else. The message is
        /// chosen before SaveChanges, because an insert fills PatientNoteId during the save.
        /// </summary>
        public Ret SavePatientNote(PatientNoteEntity entity, JwtStatus jwData)
        {
            try
            {
                entity.AddedBy = jwData.UserId;
                var res = entity.PatientNoteId == 0 ? db.PatientNote.Add(entity) : db.PatientNote.Update(entity);
                if (entity.PatientNoteId != 0) res.Property(x => x.AddedBy).IsModified = false;
                var message = SaveSuccessMessage(entity.PatientNoteId, "Patient Note");
                db.SaveChanges();
                if (res == null)
                {
                    return new Ret
                    {
                        status = false,
                        data = res,
                        message = "Failed to get data."
                    };
                }

                return new Ret
                {
                    status = true,
                    message = message
                };
            }
            catch (Exception ex)
            {
                Log.Information("getall Patient at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }

        /// <summary>
        /// Id is a patient id. The inner join to Users keeps only notes whose AddedBy matches a
        /// user and adds that user's name as AddedByName. No ordering is applied, so which matching
        /// note comes first is left to the database.
        /// </summary>
        public Ret GetPatientNoteById(int Id)
        {

            try
            {
                var result = (db.PatientNote.Join(db.Users, a => a.AddedBy, b => b.UserId, ((a, b) => new { a.PatientNoteId, a.PatientId, a.PatientNote, a.AddedBy, a.CreatedDate, a.UpdatedDate, AddedByName = b.UserName })).Where(x=>x.PatientId == Id)).FirstOrDefault();
                if (result == null)
                {
                    return new Ret
                    {
                        status = false,
                        data = result,
                        message = "Failed to get data."
                    };
                }

                return new Ret
                {
                    status = true,
                    data = result,
                    message = FetchMessage(result,"Patient Note")
                };
            }

            catch (Exception ex)
            {
                Log.Information("getall Patient at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }
        /// <summary>
        /// Same join and filter as GetPatientNoteById, returning every matching note. ToList gives
        /// an empty list, not null, when there are none.
        /// </summary>
        public Ret GetAllPatientNote(int Id)
        {

            try
            {

                var result = (db.PatientNote.Join(db.Users, a => a.AddedBy, b => b.UserId, ((a, b) => new { a.PatientNoteId, a.PatientId, a.PatientNote, a.AddedBy, a.CreatedDate, a.UpdatedDate, AddedByName = b.UserName })).Where(x=>x.PatientId == Id)).ToList();
                if (result == null)
                {
                    return new Ret
                    {
                        status = false,
                        data = result,
                        message = "Failed to get data."
                    };
                }

                return new Ret
                {
                    status = true,
                    data = result,
                    message = FetchMessage(result, "Patient Note")
                };
            }

            catch (Exception ex)
            {
                Log.Information("getall Patient at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }

        /// <summary>
        /// Registers a new family member when entity.UserId is 0, otherwise updates that member's
        /// user fields and relation. Both paths run the same email and mobile uniqueness checks as
        /// PatientSave.
        /// </summary>
        public Ret SavePatientFamilyMembers(UserdataFamilyMembersEntity entity, JwtStatus jwData)
        {
            try
            {
                object user = null;


                if (!string.IsNullOrEmpty(entity.Email))
                {
                    user = db.Users.Where(x => x.Email == entity.Email && x.Status != "Deleted" && x.UserId != entity.UserId).FirstOrDefault();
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
                    user = db.Users.Where(x => x.Mobile == entity.Mobile && x.Status != "Deleted" && x.UserId != entity.UserId).FirstOrDefault();
                    if (user != null)
                    {
                        return new Ret
                        {
                            status = false,
                            message = "User already exist with this mobile."
                        };
                    }
                }

                // The new member gets role 5, a generated password stored encrypted, and an MRN
                // built the same way as in PatientSave.
                if (entity.UserId == 0)
                {
                    entity.AddedBy = jwData.UserId;
                    var name = entity.UserName.Length >= 3
                    ? entity.UserName.Substring(0, 3)
                    : entity.UserName;
                    DateTime dob = DateTime.Parse(entity.DOB);
                    Random rnd = new Random();
                    int num = rnd.Next(100, 1000);

                    var patientMRN = name.Replace(" ", "").ToUpper() + dob.ToString("yyyyMM") + num.ToString();
                    if ( entity.UserId == 0)
                    {
                        UserEntity userEntity = new UserEntity();
                        userEntity.UserName = entity.UserName;
                        userEntity.Password = CommonLogic.Encrypt(CommonLogic.NewPassword());
                        userEntity.Email = entity.Email;
                        userEntity.Mobile = entity.Mobile;
                        userEntity.DOB = entity.DOB;
                        userEntity.RoleId = 5;
                        userEntity.Status = "Active";
                        userEntity.CreatedDate = DateTime.Now;
                        userEntity.Gender = entity.Gender;
                        var res = db.Users.Add(userEntity);
                        // Saving first makes userEntity.UserId available for the detail row and
                        // the family link below.
                        db.SaveChanges();


                        // Calls the four-argument overload, which stores only the id, national id,
                        // MRN and family head, and saves at once.
                        InsertPatientDetails(userEntity.UserId, entity.NationalId, patientMRN, entity.FamilyHeadId);


                        var nationalHealthId = patientMRN;
                        string next_line = "\n";
                        // Two message bodies embed the MRN. They are concatenated and sent the
                        // same way by email and by WhatsappModel.
                        string msgbody = $"تم تسجيلكم بنجاح  ضمن عائلة شركة بيتنا للرعاية الصحية المنزلية  برقم.   No. {nationalHealthId} {next_line} نتمى لكم دوام الصحة والعافية  {next_line} للاطلاع على الخدمات الصحية ارجو الضغط على الرابط الاتي https://renvovan.health {next_line}{next_line}";
                        string msgbody1 = $"You have been successfully registered within the Renvovan Home Health Care family, with No. {nationalHealthId} {next_line} We wish you good health and wellness {next_line} To view health services, please click on the following link {next_line} https://renvovan.health";
                       
                        // Reads back the detail row the helper just saved, to find the family head
                        // whose contacts also get the message.
                        PatientDetails Isfamily = db.PatientDetails.Where(x => x.PatientId == res.Entity.UserId).FirstOrDefault();
                        string parentMobile = "";
                        string ParentEmail = "";
                        string parentAlternateMobile = "";

                        if (Isfamily.FamilyHeadId != null && Isfamily.FamilyHeadId > 0)
                        {
                            UserEntity familyHead = db.Users.Where(x => x.UserId == Isfamily.FamilyHeadId).FirstOrDefault();
                            ParentEmail = familyHead.Email;
                            parentMobile = familyHead.Mobile;
                            parentAlternateMobile = familyHead.alternateMobileNumber;
                        }


                        var email = entity.Email;
                        var mobile = entity.Mobile;
                        var alternateMobileNumber = "";

                        if (email != null && email != "")
                        {
                            Thread t = new Thread(() => sendemail(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(email)), "Patient Portal Access", msgbody + msgbody1));
                            t.Priority = ThreadPriority.Highest;
                            t.Start();
                        }


                        if (ParentEmail != null && ParentEmail != "")
                        {
                            Thread t = new Thread(() => sendemail(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(ParentEmail)), "Patient Portal Access", msgbody + msgbody1));
                            t.Priority = ThreadPriority.Highest;
                            t.Start();
                        }


                        // Uses the five-argument overload with an empty file path.
                        SaveNotifications("Patient Registration", "Your profile is created successfully", "New profile is created with user name : " + entity.UserName, userEntity.UserId, "");

                        CommonLogic cmL = new CommonLogic();
                        ConfigKeyInfo cfgKeys = cmL.getConfigValues();

                       
                        if (!string.IsNullOrEmpty(mobile))
                        {
                            // The member's number is decrypted and sent the combined bodies once,
                            // without a translated copy.
                            WhatsappModel.SendToWhatsapp((mobile == null ? "" : CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(mobile))), msgbody + msgbody1);
                        }

                        if (!string.IsNullOrEmpty(parentMobile))
                        {
                            WhatsappModel.SendToWhatsapp((parentMobile == null ? "" : CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(parentMobile))), msgbody + msgbody1);
                        }

                        // UserId is the key filled in by the earlier save. A positive key leads to
                        // the family link being created.
                        if (userEntity.UserId > 0)
                        {
                            if (entity.Id == 0) entity.AddedBy = jwData.UserId;
                            else entity.UpdatedBy = jwData.UserId;

                            entity.MemberId = res.Entity.UserId;

                            if (entity.Id == 0)
                            {
                                // The link row joins the new member to entity.FamilyHeadId with
                                // the given relation. Id is copied from entity.Id, which is 0
                                // here, so the database assigns it.
                                UserFamilyMembersEntity userEntity1 = new UserFamilyMembersEntity();
                                userEntity1.Id = entity.Id;
                                userEntity1.MemberId = res.Entity.UserId;
                                userEntity1.FamilyHeadId = entity.FamilyHeadId;
                                userEntity1.Relation = entity.Relation;
                                userEntity1.AddedBy = jwData.UserId;
                                userEntity1.CreatedDate = DateTime.Now;
                                db.UserFamilyMembers.Add(userEntity1);
                                db.SaveChanges();
                            }

                            string resE = SaveSuccessMessage(entity.Id, "Family Member");
                            db.SaveChanges();

                            // Returns all members of the same family head, newest first.
                            List<UserFamilyMembersEntity> result = db.UserFamilyMembers.Where(x => x.FamilyHeadId == entity.FamilyHeadId).OrderByDescending(x => x.Id).ToList();

                            return new Ret
                            {
                                status = true,
                                message = resE,
                                data = result
                            };
                        }

                    }

                }
                else
                {
                    // The update path assumes both the user and its family link exist. A null from
                    // either lookup throws into the catch.
                    UserEntity userEntity = db.Users.Where(x => x.UserId == entity.UserId).FirstOrDefault();
                    userEntity.UserName = entity.UserName;
                    userEntity.Mobile = entity.Mobile;
                    userEntity.Email = entity.Email;
                    userEntity.DOB = entity.DOB;

                    userEntity.UpdatedBy = jwData.UserId;
                    userEntity.UpdatedDate = DateTime.Now;
                    db.SaveChanges();

                    UserFamilyMembersEntity familyMembers = db.UserFamilyMembers.Where(x => x.MemberId == entity.UserId).FirstOrDefault();
                    familyMembers.Relation = entity.Relation;
                    familyMembers.UpdatedBy = jwData.UserId;
                    familyMembers.UpdatedDate = DateTime.Now;

                    db.SaveChanges();

                    return new Ret
                    {
                        status = true,
                        message = "Family Member details updated Successfully"
                    };
                }

                // Reached only when the new user row came back without a positive key.
                return new Ret
                {
                    status = true,
                    message = "User Registered Successfully"
                };


            }
            catch (Exception ex)
            {
                Log.Information("Save Patient Family Members at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }

        }

        /// <summary>
        /// This overload saves at once, sets FamilyHeadId even when it is 0, and records AddedBy as
        /// 0.
        /// </summary>
        private void InsertPatientDetails(int userId, string nationalId, string PatientMRN, int familyHeadId)
        {
            PatientDetails pdetails = new PatientDetails();
            pdetails.PatientId = userId;
            pdetails.FamilyHeadId = familyHeadId;
            pdetails.NationalId = nationalId;
            pdetails.PatientMRN = PatientMRN;
            pdetails.AddedBy = 0;
            pdetails.CreatedDate = DateTime.Now;

            db.PatientDetails.Add(pdetails);
            db.SaveChanges();
        }
        /// <summary>
        /// Same as the four-argument overload but also stores a file path in FilePath.
        /// </summary>
        private void SaveNotifications(string type, string content, string adminContent, int UserId, string Path)
        {
            NotificationsEntity ne = new NotificationsEntity();
            ne.Type = type;
            ne.Content = content;
            ne.AdminContent = adminContent;
            ne.UserId = UserId;
            ne.FilePath = Path;
            ne.CreatedDate = DateTime.Now;
            db.Notifications.Add(ne);

            db.SaveChanges();
        }

        public Ret GetPatientFamilyMembers(int Id)
        {
            try
            {
                SqlParameter userId = new SqlParameter("@UserId", Id);
                var res = db.PKG_Get_Patient_Family_Members.FromSqlRaw("exec PKG_Get_Patient_Family_Members @UserId", userId).ToList();
                if (res == null)
                {
                    return new Ret
                    {
                        status = false,
                        data = res,
                        message = "Failed to get data."
                    };
                }

                return new Ret
                {
                    status = true,
                    data = res,
                    message = FetchMessage(res, "Family Details")
                };
            }
            catch (Exception ex)
            {
                Log.Information("Get Patient Family Members at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret
                {
                    status = false,   
                    message = NoDataMessage()
                };
            }
        }
    }
}
