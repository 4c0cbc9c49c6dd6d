/*
 * Reads and writes appointment records and their clinical attachments through one shared
 * DbContext, and every public method wraps its outcome in a Ret with a status, a message and
 * optional data. Plain lookups and upserts use LINQ, while role listings, the dashboard, slot
 * searches and cancellation run stored procedures with SqlParameter values. Uploaded files go to
 * Uploads subfolders of the process working directory under a timestamp-plus-GUID name, and only
 * that name is kept in the row. Creating, rescheduling and staffing an appointment save first,
 * then build an HTML mail body, hand it to MailTo (which sends on its own thread) and, in most
 * cases, store a portal notification. Errors raised inside a public method body are caught there
 * and turned into a failed Ret.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Serialization;
using Valvavik.Helpers;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Intrinsics.Arm;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using static System.Net.Mime.MediaTypeNames;

namespace DORNEVIO.Models
{
    /// <summary>
    /// Appointment data access and side effects; the message helpers called without qualification
    /// (NoDataMessage, FetchMessage, SaveSuccessMessage, FailedSaveMessage, UpdateStatusMessage)
    /// come from the MasterModel base.
    /// </summary>
    public class AppointmentModel : MasterModel
    {
        /// <summary>
        /// One context per model instance, shared by every method here, so entities tracked by one
        /// call stay tracked for later calls on the same instance and each SaveChanges also flushes
        /// anything else still pending.
        /// </summary>
        DornevioDbContext db = new DornevioDbContext();
        AuditLog auditLog = new AuditLog();
        /// <summary>
        /// Used by SaveAppointment to raise an invoice once a new appointment has been stored.
        /// </summary>
        private ZohoInvoices invoice = new ZohoInvoices();

        #region "Save Notifications for Portal"
        /// <summary>
        /// Stores one portal notification row and commits it at once with its own SaveChanges, so
        /// it also commits any other change pending on the shared context; content is the
        /// user-facing text and adminContent the text for administrators.
        /// </summary>
        private void SaveNotifications(string type, string content, string adminContent, int UserId, string Path)
        {
            NotificationsEntity entity = new NotificationsEntity();
            entity.Type = type;
            entity.Content = content;
            entity.AdminContent = adminContent;
            entity.UserId = UserId;
            entity.FilePath = Path;
            // Local server time, as with the other CreatedDate and UpdatedDate stamps in this
            // class.
            entity.CreatedDate = DateTime.Now;
            db.Notifications.Add(entity);
            db.SaveChanges();
        }
        #endregion

        #region "Convert PDF to Base64"
        /// <summary>
        /// Reads the whole file into memory and returns it as Base64 text, which is about a third
        /// longer than the file: every 3 bytes become 4 characters, so a 300 KB PDF gives roughly
        /// 400 KB of text.
        /// </summary>
        private string ConvertPDFToBase64(string filePath)
        {
            byte[] PDFBytes = System.IO.File.ReadAllBytes(filePath);
            return Convert.ToBase64String(PDFBytes);
        }
        #endregion

        /// <summary>
        /// Records the start or the end of a visit: a non-null InTime means start, otherwise the
        /// call is treated as the end and OutTime and Status are copied even if they are null.
        /// </summary>
        public Ret UpdateInOutTiming(updateTimingEntity obj)
        {
            Ret clsRes;
            try
            {
                string strMsg = "";
                // If no appointment matches, the property assignment below throws and the catch
                // returns the no-data response.
                AppointmentEntity appointment = db.Appointments.Where(x => x.AppointmentId == obj.AppointmentId).FirstOrDefault();

                // Only InTime decides the branch, so a request that carries both times is treated
                // as a start and its OutTime is ignored.
                if(obj.InTime != null)
                {
                    appointment.InTime = obj.InTime;
                    strMsg = @"Appointment started successfully";
                }
                else
                {
                    appointment.OutTime = obj.OutTime;
                    appointment.Status = obj.Status;
                    strMsg = @"Appointment completed successfully";
                }

                // Saves whichever single branch ran; a start never touches Status.
                db.SaveChanges();
                clsRes = new Ret
                {
                    status = true,
                    message = strMsg
                };
            }
            catch (Exception ex)
            {
                clsRes = new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
            return clsRes;
        }

        /// <summary>
        /// Lists appointments for a role and user through a stored procedure, plus clinician
        /// assignments for display.
        /// </summary>
        public Ret GetAll(int roleId, int userId, JWT.JwtStatus jwData)
        {
            try
            {
                // A zero argument falls back to the caller's token, so roleId 0 with a token
                // RoleId of 3 sends @RoleId = 3; any non-zero value is passed through as given.
                SqlParameter RoleId = new SqlParameter("@RoleId", roleId == 0 ? jwData.RoleId : roleId);
                SqlParameter UserId = new SqlParameter("@UserId", userId == 0 ? jwData.UserId : userId);

                // FromSqlRaw keeps the values in SqlParameter objects, so they travel as
                // parameters rather than being pasted into the SQL text.
                List<AllAppointmentInfo> res = db.hth_GetAllAppointmentsByRole
                                .FromSqlRaw("exec hth_GetAllAppointmentsByRole @RoleId,@UserId", RoleId, UserId)
                                .ToList();

                // Every row of AppointmentResources joined to its user name, not limited to the
                // appointments in res; the inner join drops assignments whose clinician has no
                // Users row, and ordering by Id keeps assignment order stable.
                var res2 =  db.AppointmentResources.Join(db.Users, a => a.ClinicianId,b => b.UserId,(a, b) => new
                        {
                            a.Id,
                            a.AppointmentId,
                            a.ClinicianId,
                            ClinicianName = b.UserName
                        }).OrderBy(x => x.Id).ToList();

                // data carries both lists side by side as res and res2, and matching a clinician
                // to an appointment is left to whoever reads it by AppointmentId.
                return new Ret
                {
                    status = true,
                    message = FetchMessage(res, "Appointment"),
                    data = new { res, res2 }
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }

        }

        public Ret GetAllNew(int Id)
        {
            try
            {
                SqlParameter PatientId = new SqlParameter("@PatientId", Id);

                List<AllAppointmentInfo> res = db.hth_GetAllAppointmentsByRoleNew
                                .FromSqlRaw("exec hth_GetAllAppointmentsByRoleNew @PatientId", PatientId)
                                .ToList();

                // Same unfiltered clinician list as in GetAll, whatever patient was asked for.
                var res2 = db.AppointmentResources.Join(db.Users, a => a.ClinicianId, b => b.UserId, (a, b) => new
                {
                    a.Id,
                    a.AppointmentId,
                    a.ClinicianId,
                    ClinicianName = b.UserName
                }).OrderBy(x => x.Id).ToList();

                return new Ret
                {
                    status = true,
                    message = FetchMessage(res, "Appointment"),
                    data = new { res, res2 }
                };


            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }

        }

        /// <summary>
        /// Creates or updates the single prescription row kept per appointment, stamped with the
        /// caller's user id.
        /// </summary>
        public Ret SaveAppointmentPrescription(AppointmentPrescriptionEntity entity, JWT.JwtStatus jwtData)
        {
            Ret clsRes;
            try
            {
                entity.AddedBy = jwtData.UserId;
                entity.UpdatedDate = DateTime.Now;

                // One prescription per AppointmentId is assumed; with duplicates, only the first
                // row found is updated.
                AppointmentPrescriptionEntity exist = db.AppointmentPrescription.Where(x => x.AppointmentId == entity.AppointmentId).FirstOrDefault();

                if (exist == null) {
                    db.AppointmentPrescription.Add(entity);
                }
                else {
                    // On update only these clinical fields and UpdatedDate are copied; AddedBy on
                    // the stored row stays as it was.
                    exist.Prescription = entity.Prescription;
                    exist.FollowUpdate = entity.FollowUpdate;
                    exist.AdmissionRequired = entity.AdmissionRequired;
                    exist.Description = entity.Description;
                    exist.DoctorNotes = entity.DoctorNotes;
                    exist.LabTestSuggestion = entity.LabTestSuggestion;
                    exist.UpdatedDate = DateTime.Now;
                }

                // The message is chosen before SaveChanges from the incoming entity's Id as the
                // client sent it, not from any key the database assigns.
                string strmsg = SaveSuccessMessage(entity.Id, "Appointment Prescription");
                db.SaveChanges();
                clsRes = new Ret
                {
                    status = true,
                    message = strmsg
                };
            }
            catch (Exception ex)
            {
                clsRes = new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
            return clsRes;
        }



        /// <summary>
        /// Returns the prescription of the given appointment; when there is none, data is an empty
        /// object rather than null.
        /// </summary>
        public Ret GetByIdPresc(int Id)
        {
            try
            {
                object res = db.AppointmentPrescription.Where(x => x.AppointmentId == Id).FirstOrDefault();
                return new Ret
                {
                    status = true,
                    message = FetchMessage(res, "Appointment Prescription"),
                    data = res ?? new { }
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }


        }


        /// <summary>
        /// Returns the whole Medicine table in one list.
        /// </summary>
        public Ret GetMedicineForPresc(int Id)
        {
            try
            {
                List<MedicineEntity> res = db.Medicine.ToList();
                if (res == null) return new Ret { status = true, message = NoDataMessage() };
                return new Ret
                {
                    status = true,
                    message = FetchMessage(res, "Medicine"),
                    data = res
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Replaces the vitals of an appointment: any existing rows for it are deleted, then the
        /// posted row is inserted.
        /// </summary>
        public Ret SaveAppointmentVitals(AppointmentVitalsEntity entity)
        {
            try
            {

                // 0 marks a first save and 1 a replacement; it is passed to SaveSuccessMessage to
                // pick the wording.
                int flag = 0;

                var exists = db.AppointmentVitals.Where(x => x.AppointmentId == entity.AppointmentId).FirstOrDefault();
                if(exists != null)
                {
                    // The delete is committed by its own SaveChanges before the insert, so a
                    // failing insert leaves the appointment with no vitals at all.
                    db.AppointmentVitals.RemoveRange(db.AppointmentVitals.Where(x => x.AppointmentId == entity.AppointmentId));
                    db.SaveChanges();
                    flag = 1;
                }

                db.AppointmentVitals.Add(entity);
                db.SaveChanges();

                return new Ret
                {
                    status = true,
                    message = SaveSuccessMessage(flag, "Appointment Vitals")
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Replaces the allergy list of an appointment with the posted collection, the same
        /// delete-then-insert pattern as the vitals.
        /// </summary>
        public Ret SaveAppointmentAllergies(AppointmentCollection collection)
        {
            try
            {
                int flag = 0;

                var exists = db.AppointmentAllergies.Where(x => x.AppointmentId == collection.appointmentId).FirstOrDefault();
                if (exists != null)
                {
                    // Deletion is keyed on collection.appointmentId, while the new rows below take
                    // AppointmentId from each item, so the two must match for the list to stay on
                    // one appointment.
                    db.AppointmentAllergies.RemoveRange(db.AppointmentAllergies.Where(x => x.AppointmentId == collection.appointmentId));
                    db.SaveChanges();
                    flag = 1;
                }

                // An empty Allergies list just leaves the appointment with no rows; flag still
                // reports a replacement when rows existed.
                foreach (var allergy in collection.Allergies)
                {
                    AppointmentAllergiesEntity AllergenReactions = new AppointmentAllergiesEntity
                    {
                        AppointmentId = allergy.AppointmentId,
                        Allergy = allergy.Allergy,
                        Reaction = allergy.Reaction
                    };

                    db.AppointmentAllergies.Add(AllergenReactions);
                }

                // All new rows are inserted in one SaveChanges, so either every item is stored or
                // none is.
                db.SaveChanges();

                return new Ret
                {
                    status = true,
                    message = SaveSuccessMessage(flag, "Appointment Allergies & Reactions")
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Creates or updates the single care plan of an appointment; only CarePlanContent changes
        /// on update.
        /// </summary>
        public Ret SaveAppointmentCarePlan(AppointmentCarePlanEntity entity, JWT.JwtStatus jwData)
        {
            try
            {
                entity.AddedBy = jwData.UserId;

                AppointmentCarePlanEntity exist = db.AppointmentCarePlan.Where(x => x.AppointmentId == entity.AppointmentId).FirstOrDefault();

                if (exist == null) {

                    db.AppointmentCarePlan.Add(entity);
                }
                else {
                    exist.CarePlanContent = entity.CarePlanContent;
                }

                db.SaveChanges();
                // The id given to SaveSuccessMessage is 0 for a new plan and the stored plan's key
                // for an update, which lets the helper word the message.
                return new Ret
                {
                    status = true,
                    message = SaveSuccessMessage(exist == null ? 0 : exist.AppointmentCarePlanId, "Appointment CarePlan")
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Returns the first vitals row of the appointment; with none, status is still true and
        /// data is left unset.
        /// </summary>
        public Ret GetAppointmentVitalsInfo(int Id) {
            try
            {
                var res = db.AppointmentVitals.Where(x=>x.AppointmentId == Id).FirstOrDefault();
                if(res == null)
                {
                    return new Ret
                    {
                        status = true,
                        message = NoDataMessage()
                    };
                }

                return new Ret
                {
                    status = true,
                    message = FetchMessage(res, "Appointment Vitals"),
                    data = res
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Returns every allergy row of the appointment as a list.
        /// </summary>
        public Ret GetAppointmentAllergiesInfo(int Id)
        {
            try
            {
                // ToList yields an empty list when nothing matches, and that empty list goes out
                // through the second return with FetchMessage.
                var res = db.AppointmentAllergies.Where(x => x.AppointmentId == Id).ToList();

                if (res == null)
                {
                    return new Ret
                    {
                        status = true,
                        message = NoDataMessage()
                    };
                }

                return new Ret
                {
                    status = true,
                    message = FetchMessage(res, "Appointment Allergies"),
                    data = res
                };

            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Returns the care plan of the appointment; with none, status stays true and only the
        /// no-data message is sent.
        /// </summary>
        public Ret GetAppointmentCarePlan(int Id)
        {
            try
            {
                var res = db.AppointmentCarePlan.Where(x => x.AppointmentId == Id).FirstOrDefault();
                if (res == null)
                {
                    return new Ret
                    {
                        status = true,
                        message = NoDataMessage()
                    };
                }

                return new Ret
                {
                    status = true,
                    message = FetchMessage(res, "Appointment CarePlan"),
                    data =  res
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// HTML body sent to a patient when an appointment is created; lines are joined with br
        /// tags.
        /// </summary>
        private string MailContentForAppointmentConsent(string PatientName, int appointmentId, decimal amount, string PaymentType, string PortfolioName)
        {
            CommonLogic Cm = new CommonLogic();
            ConfigKeyInfo cs = Cm.getConfigValues();
            string body = "";
            string strGap = "<br />";
            body += "Dear " + PatientName + "," + strGap;
            body += strGap;
            body += "Your appointment request is created successfully." + strGap;
            body += "We look forward to seeing you!" + strGap;
            body += strGap;
            // The exact string "Pay Later" adds the app download lines so the patient can pay
            // later; any other PaymentType, including null, skips them.
            if (PaymentType == "Pay Later")
            {
                body += "To complete the appointment payment click on the below link" + strGap;
                body += "For Android : https://play.google.com/store/apps/details?id=ANDROID_APP_ID&pcampaignid=web_share" + strGap;
                body += "For IOS : https://apps.apple.com/in/app/home-care/idIOS_APP_ID" + strGap;
                body += strGap;
            }

            body += "Auto Generated Email" + strGap;
            body += "Renvovan" + strGap;

            return body;
        }

        /// <summary>
        /// Fixed HTML body that takes no input and walks the reader through activating a
        /// subscription in a partner app.
        /// </summary>
        private string MailContentForAppointmentConsentDroobiHealth()
        {
            CommonLogic Cm = new CommonLogic();
            ConfigKeyInfo cs = Cm.getConfigValues();
            string body = "";
            string strGap = "<br />";
            body += "Thank you for subscribing to the Diabetes Care Program by Renvovan Home Healthcare Services! You've taken an important step towards taking care of your health." + strGap;
            body += "Please activate your premium subscription with 5 easy steps: " + strGap;
            body += " 1. Open this link: https://droobihealth.app.link/RENVOVAN " + strGap +
                " 2. A browser window will open. Click 'Get the App.' " + strGap +
                " 3. Let the App Store (iPhone) or Play Store (Android) open to see the Droobi Health app. Download it." + strGap +
                " 4. Click 'Open' after the download is completed and tap 'Allow' on all the pop-ups that show up." + strGap +
                " 5. Create an account and enter your health details." + strGap +
                " That's it! You will now have premium access and the Renvovan logo will appear on your app home screen. You can start tracking your health data and chatting with your health experts." + strGap +
                " For any support, please contact us on :  +966500000000 " + strGap + strGap;

            body += "Auto Generated Email" + strGap;

            body += "Renvovan" + strGap;

            return body;
        }

        /// <summary>
        /// HTML body for a mail that carries a prescription file as an attachment.
        /// </summary>
        private string MailContentForPresc(string PatientName)
        {
            CommonLogic Cm = new CommonLogic();
            ConfigKeyInfo cs = Cm.getConfigValues();
            string body = "";
            string strGap = "<br />";
            body += "Dear " + PatientName + "," + strGap;
            body += strGap;
            body += "Please find your appointment prescription attached." + strGap;
            body += strGap;

            body += "Auto Generated Email" + strGap;
            body += "Renvovan" + strGap;

            return body;
        }

        /// <summary>
        /// HTML body asking for feedback; the appointment id is appended to the link so the page
        /// knows which visit is rated.
        /// </summary>
        private string MailContentForFeedBack(string PatientName, int appointmentId)
        {
            CommonLogic Cm = new CommonLogic();
            ConfigKeyInfo cs = Cm.getConfigValues();
            string body = "";
            string strGap = "<br />";
            body += "Dear " + PatientName + "," + strGap;
            body += strGap;
            body += "Your appointment has been completed successfully" + strGap;
            body += "Please give your feedback by clicking on below link." + strGap;
            body += "https://portal.homecare.example/feedback/" + appointmentId.ToString() + strGap;
            body += strGap;

            body += "Auto Generated Email" + strGap;
            body += "Renvovan" + strGap;

            return body;
        }

        /// <summary>
        /// HTML body confirming a received payment.
        /// </summary>
        private string MailContentForPayment(string PatientName, decimal Amount)
        {
            CommonLogic Cm = new CommonLogic();
            ConfigKeyInfo cs = Cm.getConfigValues();
            string body = "";
            string strGap = "<br />";
            body += "Dear " + PatientName + "," + strGap;
            body += strGap;
            // Formatted with two decimals, so 150 becomes 150.00 and 99.5 becomes 99.50.
            body += "We have received your payment of Amount :" + Amount.ToString("0.00") + strGap;
            body += strGap;

            body += "Auto Generated Email" + strGap;
            body += "Renvovan" + strGap;

            return body;
        }

        /// <summary>
        /// Patient-facing confirmation body; Type is spliced into the first sentence and PhyName
        /// may hold several names already joined by the caller.
        /// </summary>
        private string MailContentForBooked(string PatientName,string PhyName, string Date, string Time, string Type, string teleConsultation, int AppointmentId)
        {
            CommonLogic Cm = new CommonLogic();
            ConfigKeyInfo cs = Cm.getConfigValues();
            string body = "";
            string strGap = "<br />";
            body += "Dear " + PatientName + "," + strGap;
            body += strGap;
            body += "Your "+ Type + " is done successfully with Dr." + PhyName + strGap;
            body += "On " + Date + " At " + Time + strGap;
            // Only the exact, case-sensitive value "Yes" adds the call link, which ends with the
            // appointment id so each visit has its own room.
            if(teleConsultation == "Yes")
                body += $"Please join the teleconsultation call using followed link:{strGap}https://meet.homecare.example:8443/{AppointmentId}{strGap}";
            body += "For more details login to the portal with your credentails." + strGap;
            body += strGap;

            body += "Auto Generated Email" + strGap;
            body += "Renvovan" + strGap;

            return body;
        }

        /// <summary>
        /// Body sent to a clinician newly assigned to an appointment.
        /// </summary>
        private string MailContentForPhysicianChange(string PatientName, string PhyName, string Date, string Time, string teleConsultation, int AppointmentId)
        {
            CommonLogic Cm = new CommonLogic();
            ConfigKeyInfo cs = Cm.getConfigValues();
            string body = "";
            string strGap = "<br />";
            body += "Dear " + PhyName + "," + strGap;
            body += strGap;
            body += "We are pleased to inform you that a new appointment has been scheduled for you." + strGap;
            body += "The details are as follows:" + strGap;
            body += "Patient Name : " + PatientName + strGap;
            // Date is parsed again with Convert.ToDateTime and shown day first; the callers here
            // pass yyyy-MM-dd, which parses in any culture, while an unparseable string throws out
            // of the calling method's try block.
            body += "Appointment Date : " + Convert.ToDateTime(Date).ToString("dd/MM/yyyy") + strGap;
            body += "Appointment Time : " + Time + strGap;
            if (teleConsultation == "Yes")
                body += $"Please join the teleconsultation call using followed link:{strGap}https://meet.homecare.example:8443/{AppointmentId}{strGap}";
            body += strGap;

            body += "Auto Generated Email" + strGap;
            body += "Renvovan" + strGap;

            return body;
        }

        /// <summary>
        /// Patient-facing reschedule notice; Date and Time are printed exactly as passed.
        /// </summary>
        private string MailContentForAppointmentTimeChangeForPatient(string PatientName, string Date, string Time, string teleConsultation, int appointmentId)
        {
            CommonLogic Cm = new CommonLogic();
            ConfigKeyInfo cs = Cm.getConfigValues();
            string body = "";
            string strGap = "<br />";
            body += "Dear " + PatientName + "," + strGap;
            body += strGap;
            body += "Your appointment is resecheduled to " + Date + " at " + Time + strGap;
            if (teleConsultation == "Yes")
                body += $"Please join the teleconsultation call using followed link:{strGap}https://meet.homecare.example:8443/{appointmentId}{strGap}";
            body += "For more details login to the portal with your credentails." + strGap;
            body += strGap;

            body += "Auto Generated Email" + strGap;
            body += "Renvovan" + strGap;

            return body;
        }

        /// <summary>
        /// Clinician-facing reschedule notice; like the physician-change body it reparses Date and
        /// prints it day first.
        /// </summary>
        private string MailContentForAppointmentTimeChangeForPhy(string PhyName,string PatientName, string Date, string Time, string teleConsultation, int appointmentId)
        {
            CommonLogic Cm = new CommonLogic();
            ConfigKeyInfo cs = Cm.getConfigValues();
            string body = "";
            string strGap = "<br />";
            body += "Dear " + PhyName + "," + strGap;
            body += strGap;
            body += $"This is to inform you that your appointment with {PatientName} has been rescheduled to {Convert.ToDateTime(Date).ToString("dd/MM/yyyy")} at {Time}." + strGap;
            if (teleConsultation == "Yes")
                body += $"Please join the teleconsultation call using followed link:{strGap}https://meet.homecare.example:8443/{appointmentId}{strGap}";
            body += strGap;

            body += "Auto Generated Email" + strGap;
            body += "Renvovan" + strGap;

            return body;
        }

        /// <summary>
        /// HTML body telling a patient that a consultation with the named doctor is done.
        /// </summary>
        private string MailContentForConsulted(string PatientName,string PhyName)
        {
            CommonLogic Cm = new CommonLogic();
            ConfigKeyInfo cs = Cm.getConfigValues();
            string body = "";
            string strGap = "<br />";
            body += "Dear " + PatientName + "," + strGap;
            body += strGap;
            body += "Your appointment consultation is done with Dr." + PhyName + strGap;
            body += "For more information login to the server with your credentails and check the appointment details." + strGap;

            body += strGap;
            body += "Auto Generated Email" + strGap;
            body += "Renvovan" + strGap;

            return body;
        }

        /// <summary>
        /// HTML body for a mail carrying a lab appointment receipt as an attachment.
        /// </summary>
        private string MailContentForLabAppointment(string PatientName)
        {
            CommonLogic Cm = new CommonLogic();
            ConfigKeyInfo cs = Cm.getConfigValues();
            string body = "";
            string strGap = "<br />";
            body += "Dear " + PatientName + "," + strGap;
            body += strGap;
            body += "Please find your lab appointment receipt attached." + strGap;
            body += strGap;

            body += "Auto Generated Email" + strGap;
            body += "Renvovan" + strGap;

            return body;
        }

        /// <summary>
        /// HTML body for a mail carrying a medicine bill as an attachment.
        /// </summary>
        private string MailContentForMedicineBill(string PatientName)
        {
            CommonLogic Cm = new CommonLogic();
            ConfigKeyInfo cs = Cm.getConfigValues();
            string body = "";
            string strGap = "<br />";
            body += "Dear " + PatientName + "," + strGap;
            body += strGap;
            body += "We hope this message finds you well." + strGap;
            body += "We are writing to provide you with a copy of your recent medicine bill." + strGap;
            body += "Please find the attached file below." + strGap;
            body += strGap;

            body += "Auto Generated Email" + strGap;
            body += "Renvovan" + strGap;

            return body;
        }

        /// <summary>
        /// Sends through SendMail; type "attachment" attaches the file at the given path, any other
        /// type sends the body alone.
        /// </summary>
        private void sendemail(string to, string subject, string body, string type, string NewFileNameWithFullPath)
        {
            try
            {
                SendMail sg = new SendMail();
                if (type == "attachment")
                    sg.SendEmailWithAttachment(to, "", subject, body, "", NewFileNameWithFullPath);
                else
                    sg.SendEmailWithTemplate(to, "", subject, body, "", "");
            }
            catch (Exception ex)
            {
                // Send failures are only logged, so the caller carries on as if the mail went out.
                Log.Information("sendmail appointment at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Body-only send used by MailTo; it swallows and logs errors the same way as the overload
        /// above.
        /// </summary>
        private void sendemail(string to, string subject, string body)
        {
            try
            {
                SendMail sg = new SendMail();
                sg.SendEmailWithTemplate(to, "", subject, body, "", "");
            }
            catch (Exception ex)
            {
                Log.Information("sendmail appointment at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Runs the dashboard procedure for the caller's user, a date range and a portfolio, and
        /// returns its first row.
        /// </summary>
        public Ret Dashboard(JWT.JwtStatus jwData, string fromDate, string toDate, int portfolioId)
        {
            try
            {
                SqlParameter UserId = new SqlParameter("@UserId", jwData.UserId);
                // Dates go to the procedure as the strings received, so their parsing is left to
                // SQL Server.
                SqlParameter FromDate = new SqlParameter("@FromDate", fromDate);
                SqlParameter ToDate = new SqlParameter("@ToDate", toDate);
                SqlParameter PortfolioId = new SqlParameter("@portfolioId", portfolioId);

                List<AppointmentDashboard> resData = db.hth_AppointmentDashboard.FromSqlRaw("exec hth_AppointmentDashboard @UserId,@FromDate,@ToDate,@portfolioId", UserId, FromDate, ToDate, PortfolioId).ToList();

                // data is the first row, or null when the procedure returns nothing.
                return new Ret
                {
                    status = true,
                    message = FetchMessage(resData, "Dashboard"),
                    data = resData.FirstOrDefault()
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }

        #region "Save Clinical Photography Form"
        /// <summary>
        /// Stores an uploaded clinical photo on disk and adds a row holding its generated file
        /// name; a form without a file is rejected.
        /// </summary>
        public Ret SaveClinicalPhotography(ClinicalPhotographyForm entityForm, JWT.JwtStatus jwData)
        {

            try
            {
                string strmsg;
                CommonLogic cm = new CommonLogic();
                // 14 timestamp digits followed by a 32-character hex GUID; the original extension
                // is added below, so an upload named scan.JPG is stored as that 46-character stem
                // plus .JPG and two uploads never share a name.
                string NewFileName = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N");
                string strErr = "";
                ClinicalPhotographyEntity entity = new ClinicalPhotographyEntity();

                if (entityForm.UploadFile != null)
                {
                    string fileExtension = Path.GetExtension(entityForm.UploadFile.FileName.ToString());
                    NewFileName += fileExtension;
                    // Path.GetFullPath resolves the relative folder against the process working
                    // directory, and the folder is created on first use.
                    if (!Directory.Exists(Path.GetFullPath("Uploads/ClinicalPhotography/")))
                    {
                        Directory.CreateDirectory(Path.GetFullPath("Uploads/ClinicalPhotography/"));
                    }
                    // Removes any literal ~\ segment from the resolved path before writing.
                    string NewFileNameWithFullPath = Path.GetFullPath("Uploads/ClinicalPhotography/" + NewFileName).Replace("~\\", "");

                    bool uploaded = cm.upload(entityForm.UploadFile, NewFileNameWithFullPath, false);

                    if (!uploaded)
                    {
                        strErr = "Failed to upload image.";
                    }
                }

                // Both a missing file and a failed write end here with a failure and no database
                // row.
                if (entityForm.UploadFile == null || strErr != "")
                {
                    return new Ret
                    {
                        status = false,
                        message = FailedSaveMessage()
                    };
                }

                entity.Description = entityForm.Description;
                entity.AppointmentId = entityForm.AppointmentId;
                // Only the generated name is stored; readers and deleters rebuild the full path
                // from the same Uploads folder.
                entity.FileName = NewFileName;
                entity.AddedBy = jwData.UserId;
                entity.CreatedDate = DateTime.Now;


                db.ClinicalPhotography.Add(entity);
                // The id passed for the message is the form's Id, read before SaveChanges.
                strmsg = SaveSuccessMessage(entityForm.Id, "Clinical Photography");
                // The file is already on disk at this point, so if SaveChanges throws, the catch
                // returns failure and the written file stays in the folder.
                db.SaveChanges();
                return new Ret
                {
                    status = true,
                    message = strmsg,
                };

            }
            catch (Exception ex)
            {
                Log.Information("Save Facility at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }
        #endregion

        #region "Get Appointments Clinical Photography Form"

        /// <summary>
        /// Lists the photos of an appointment with the name of the user who added each one.
        /// </summary>
        public Ret GetClinicalPhotography(int Id)
        {
            try
            {
                // Inner join on AddedBy, so a photo whose uploader has no Users row is left out.
                var res = db.ClinicalPhotography
                    .Join(
                        db.Users,
                        a => a.AddedBy,
                        b => b.UserId,
                        (a, b) => new
                        {
                            a.Id,
                            a.AppointmentId,
                            a.FileName,
                            a.Description,
                            a.CreatedDate,
                            a.AddedBy,
                            b.UserName
                        }
                    ).Where(x => x.AppointmentId == Id).ToList();

                // An appointment with no photos gets status false together with the empty list.
                if (res == null || res.Count == 0)
                {
                    return new Ret
                    {
                        status = false,
                        data = res,
                        message = "Failed to get data."
                    };
                }
                else
                {
                    return new Ret
                    {
                        status = true,
                        data = res,
                        message = "Data loded successfully."
                    };
                }

            }
            catch (Exception ex)
            {
                Log.Information("getall Patient at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }
        #endregion

        /// <summary>
        /// Records a payment on an appointment and tells the patient the request was created.
        /// </summary>
        public Ret UpdatePaymentStatus(StatusUpdate entity)
        {
            try
            {
                AppointmentEntity res = db.Appointments.Where(x => x.AppointmentId == entity.Id).FirstOrDefault();
                res.PaymentStatus = entity.Status;
                res.PaymentType = entity.PaymentType;
                // Payments accumulate: a stored PaidAmount of null counts as 0, so null plus 50
                // gives 50, and 100 plus 50 gives 150.
                res.PaidAmount = (res.PaidAmount ?? 0) + entity.PaidAmount;

                // The payment is committed before the user lookup, so a failure further down still
                // leaves the payment saved while the Ret reports failure.
                db.SaveChanges();

                // If the patient row is missing, user.UserName throws and the notification is
                // never written.
                UserEntity user = db.Users.Where(x=> x.UserId == res.PatientId).FirstOrDefault();

                SaveNotifications("Appointment", "Your appointment request is created successfully.", "Appointment request is created for "+user.UserName+".", res.PatientId, "");

                return new Ret
                {
                    status = true,
                    message = UpdateStatusMessage("Payment")
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }


        /// <summary>
        /// Sets IsConsentSend on the appointment from the request; a missing appointment throws
        /// into the catch.
        /// </summary>
        public Ret UpdateConsentStatus(StatusUpdate entity)
        {
            try
            {
                AppointmentEntity res = db.Appointments.Where(x => x.AppointmentId == entity.Id).FirstOrDefault();
                res.IsConsentSend = entity.IsConsentSend;

                db.SaveChanges();
                return new Ret
                {
                    status = true,
                    message = UpdateStatusMessage("Consent")
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Copies the request's Status onto the appointment and saves it.
        /// </summary>
        public Ret UpdateStatus(StatusUpdate entity)
        {
            try
            {
                AppointmentEntity res = db.Appointments.Where(x => x.AppointmentId == entity.Id).FirstOrDefault();
                res.Status = entity.Status;

                db.SaveChanges();
                return new Ret
                {
                    status = true,
                    message = UpdateStatusMessage("Payment")
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }


        /// <summary>
        /// Runs the today-appointments procedure, which takes no parameters, and returns all its
        /// rows.
        /// </summary>
        public Ret GetAllTodayAppointmentsById()
        {
            try
            {
                object res = db.hth_GetAllTodayAppointments
                                .FromSqlRaw("exec hth_GetAllTodayAppointments")
                                .ToList();
                return new Ret
                {
                    status = true,
                    message = FetchMessage(res, "Appointment"),
                    data = res ?? new { }
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Returns the slot rows the procedure computes for one physician on the given date string.
        /// </summary>
        public Ret GetPhysicianSlots(int Id,string date)
        {
            try
            {
                SqlParameter PhysicianId = new SqlParameter("@PhysicianId", Id);
                SqlParameter Date = new SqlParameter("@Date", date);

                object res = db.hth_GetPhysicianSlots
                                .FromSqlRaw("exec hth_GetPhysicianSlots @PhysicianId,@Date", PhysicianId, Date)
                                .ToList();
                return new Ret
                {
                    status = true,
                    message = FetchMessage(res, "Physician Slots"),
                    data = res ?? new { }
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Returns the physicians the procedure finds free between the two times, plus a
        /// clinician-to-portfolio lookup.
        /// </summary>
        public Ret GetAvlPhysiciansBetweenGivenSlots(string StartTime, string EndTime)
        {
            try
            {
                SqlParameter startTime = new SqlParameter("@StartTime", StartTime);
                SqlParameter endTime = new SqlParameter("@EndTime", EndTime);

                var clinicians = db.hth_GetAvlPhysiciansBetweenGivenSlotsNew
                                .FromSqlRaw("exec hth_GetAvlPhysiciansBetweenGivenSlotsNew @StartTime,@EndTime", startTime, endTime)
                                .ToList();

                // Every clinician-portfolio pair with its portfolio name, not limited to the
                // clinicians found free; the join through Users drops rows whose user no longer
                // exists.
                var res = db.ClinicianPortfolio.Join(
                        db.Users,
                        a => a.UserId,
                        b => b.UserId,
                        (a, b) => new
                        {
                            a,
                            b
                        }
                        ).Join(
                        db.Portfolio,
                        c=> c.a.PortfolioId,
                        d=> d.PortfolioId,
                        (c,d)=> new
                        {
                            c.a.UserId,
                            c.a.PortfolioId,
                            d.PortfolioName
                        }
                        ).ToList();

                // Both lists travel together as clinicians and res, and the reader matches them by
                // UserId.
                return new Ret
                {
                    status = true,
                    message = FetchMessage(clinicians, "Physician Slots"),
                    data = new { clinicians, res }
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Returns the drivers the procedure finds free between the two times.
        /// </summary>
        public Ret GetAvlDriversBetweenGivenSlots(string StartTime, string EndTime)
        {
            try
            {
                SqlParameter startTime = new SqlParameter("@StartTime", StartTime);
                SqlParameter endTime = new SqlParameter("@EndTime", EndTime);

                object res = db.hth_GetAvlDriversBetweenGivenSlotsNew
                                .FromSqlRaw("exec hth_GetAvlDriversBetweenGivenSlotsNew @StartTime,@EndTime", startTime, endTime)
                                .ToList();

                return new Ret
                {
                    status = true,
                    message = FetchMessage(res, "Driver Slots"),
                    data = res ?? new { }
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }


        /// <summary>
        /// Returns the first detail row stored for the appointment; data is null when there is
        /// none.
        /// </summary>
        public Ret GetAppointmentDetailsById(int Id)
        {
            try
            {
                AppointmentTranEntity res = db.AppointmentTran.Where(x => x.AppointmentId == Id).FirstOrDefault();
                return new Ret
                {
                    status = true,
                    message = FetchMessage(res, "Appointment Details"),
                    data = res
                };
            }
            catch
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Lists stored detail rows whose appointment has Status exactly "Completed"; the
        /// comparison runs in SQL, so its case rules follow the column collation.
        /// </summary>
        public Ret GetCompletedAppointmentDetails()
        {
            try
            {
                var res = db.AppointmentTran
                    .Join(
                        db.Appointments,
                        a=>a.AppointmentId,
                        b=>b.AppointmentId,
                        (a, b) => new
                        {
                            a.AppointmentId,
                            a.Id,
                            a.JsonContent,
                            a.CreatedDate,
                            b.Status
                        }
                    ).Where(x=>x.Status == "Completed").ToList();
                return new Ret
                {
                    status = true,
                    message = FetchMessage(res, "Appointment Details"),
                    data = res
                };
            }
            catch
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Upserts the JSON detail document of an appointment: an existing row gets only its
        /// JsonContent replaced, otherwise the posted entity is inserted.
        /// </summary>
        public Ret SaveAppointmentDetails(AppointmentTranEntity entity, JWT.JwtStatus jwData)
        {
            Ret clsRes;
            try
            {
                entity.AddedBy = jwData.UserId;
                AppointmentTranEntity exist = db.AppointmentTran.Where(x => x.AppointmentId == entity.AppointmentId).FirstOrDefault();
                if(exist!= null)
                    exist.JsonContent = entity.JsonContent;
                else
                    db.AppointmentTran.Add(entity);
                // The message is chosen from the posted entity's Id before SaveChanges runs.
                string strmsg = SaveSuccessMessage(entity.Id, "Appointment");
                db.SaveChanges();
                clsRes = new Ret
                {
                    status = true,
                    message = strmsg
                };
            }
            catch (Exception ex)
            {
                clsRes = new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
            return clsRes;
        }

        /// <summary>
        /// Deletes a patient education record, then its file if the file is still present.
        /// </summary>
        public Ret DeletePatientEducation(int Id)
        {
            try
            {
                string resmsg = "";
                PatientEducationEntity entity = db.PatientEducation.Where(x => x.Id == Id).FirstOrDefault();
                // With no matching record the path points at the folder itself, but it is used
                // only inside the check below.
                string filePath = Path.GetFullPath("Uploads/PatientEducation/" + entity?.FileName);

                if (entity != null)
                {
                    db.PatientEducation.Remove(entity);
                    // The row is committed first; a file that cannot be deleted afterwards makes
                    // the catch return failure though the row is already gone.
                    db.SaveChanges();

                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }
                    resmsg = "Record deleted successfully.";
                }

                // A missing record still gives status true, only with an empty message.
                return new Ret
                {
                    status = true,
                    message = resmsg
                };

            }
            catch (Exception ex)
            {
                Log.Information("getall Patient at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }

        /// <summary>
        /// Same delete order as for patient education: row first, then the file in the clinical
        /// photography folder.
        /// </summary>
        public Ret DeleteClinicalPhotography(int Id)
        {
            try
            {
                string resmsg = "";
                ClinicalPhotographyEntity entity = db.ClinicalPhotography.Where(x => x.Id == Id).FirstOrDefault();
                string filePath = Path.GetFullPath("Uploads/ClinicalPhotography/" + entity?.FileName);

                if (entity != null)
                {
                    db.ClinicalPhotography.Remove(entity);
                    db.SaveChanges();

                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }
                    resmsg = "Record deleted successfully.";
                }

                return new Ret
                {
                    status = true,
                    message = resmsg
                };

            }
            catch (Exception ex)
            {
                Log.Information("getall Patient at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }

        /// <summary>
        /// Stores a new endorsement file for an appointment and replaces the one stored before, so
        /// one endorsement per appointment is kept.
        /// </summary>
        public Ret SaveEndorsementFile(EndorsementFileForm entityForm, JWT.JwtStatus jwData)
        {
            try
            {
                string strmsg;
                // The previous endorsement is looked up before the upload and removed only after
                // the new file is written, so a failed upload leaves the old one in place.
                EndorsementFileEntity exists = db.EndorsementFile.Where(x => x.AppointmentId == entityForm.AppointmentId).FirstOrDefault();

                CommonLogic cm = new CommonLogic();
                string NewFileName = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N");
                string strErr = "";
                EndorsementFileEntity entity = new EndorsementFileEntity();

                if (entityForm.UploadFile != null)
                {
                    string fileExtension = Path.GetExtension(entityForm.UploadFile.FileName.ToString());
                    NewFileName += fileExtension;
                    if (!Directory.Exists(Path.GetFullPath("Uploads/Endorsement/")))
                    {
                        Directory.CreateDirectory(Path.GetFullPath("Uploads/Endorsement/"));
                    }
                    // Same naming and path handling as the clinical photo upload, in the
                    // Endorsement folder.
                    string NewFileNameWithFullPath = Path.GetFullPath("Uploads/Endorsement/" + NewFileName).Replace("~\\", "");

                    bool uploaded = cm.upload(entityForm.UploadFile, NewFileNameWithFullPath, false);

                    if (!uploaded)
                    {
                        strErr = "Failed to upload image.";
                    }
                }

                if (entityForm.UploadFile == null || strErr != "")
                {
                    return new Ret
                    {
                        status = false,
                        message = FailedSaveMessage()
                    };
                }

                // Replacement runs in two commits: the old row is removed and saved here, then its
                // file deleted, and only then is the new row added.
                if (exists != null)
                {
                    string filePath = Path.GetFullPath("Uploads/Endorsement/" + exists.FileName);

                    db.EndorsementFile.Remove(exists);
                    db.SaveChanges();

                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }
                }

                entity.Description = entityForm.Description;
                entity.AppointmentId = entityForm.AppointmentId;
                entity.FileName = NewFileName;
                entity.AddedBy = jwData.UserId;
                entity.CreatedDate = DateTime.Now;

                db.EndorsementFile.Add(entity);
                // The message id is the form's Id, read before SaveChanges.
                strmsg = SaveSuccessMessage(entityForm.Id, "Endorsement File");
                db.SaveChanges();

                return new Ret
                {
                    status = true,
                    message = strmsg,
                };

            }
            catch (Exception ex)
            {
                Log.Information("Save Facility at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }

        /// <summary>
        /// Lists the endorsement files of an appointment with the uploader's name; no rows gives
        /// status false with the empty list.
        /// </summary>
        public Ret GetEndorsementFile(int Id)
        {
            try
            {
                
                var res = db.EndorsementFile
                    .Join(
                        db.Users,
                        a => a.AddedBy,
                        b => b.UserId,
                        (a, b) => new
                        {
                            a.Id,
                            a.AppointmentId,
                            a.FileName,
                            a.Description,
                            a.CreatedDate,
                            a.AddedBy,
                            b.UserName
                        }
                    ).Where(x=>x.AppointmentId == Id).ToList();

                if (res == null || res.Count == 0)
                {
                    return new Ret
                    {
                        status = false,
                        data = res,
                        message = "Failed to get data."
                    };
                }
                else
                {
                    return new Ret
                    {
                        status = true,
                        data = res,
                        message = "Data loded successfully."
                    };
                }

            }
            catch (Exception ex)
            {
                Log.Information("getall Patient at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }


        /// <summary>
        /// Stores a payment row, waits, then posts a payment receipt through ZohoPaymentReceive.
        /// </summary>
        public Ret AddAppointmentPayment(AppointmentPaymentEntity entity)
        {
            try
            {
                // Starts at one, so Wait below blocks until the single Signal from the delayed
                // task.
                CountdownEvent countDownEvent = new CountdownEvent(1);

                var res = db.AppointmentPayment.Add(entity);
                // The payment row is committed before the wait, so it stays saved whatever the
                // receipt call does.
                db.SaveChanges();

                // The background task signals after 15000 ms, so the request thread sits blocked
                // for at least 15 seconds before the receipt is sent.
                Task.Run(async () =>
                {
                    await Task.Delay(15000);
                    countDownEvent.Signal();
                });

                countDownEvent.Wait();

                ZohoPaymentReceive zoho = new ZohoPaymentReceive();
                // An exception here is caught below and returns the generic error, even though the
                // payment row is already stored.
                zoho.ZohoPaymentReceipt(entity);

                if (res == null)
                {
                    return new Ret
                    {
                        status = false,
                        data = res,
                        message = "Failed to get data."
                    };
                }
                else
                {
                    return new Ret
                    {
                        status = true,
                        message = SaveSuccessMessage(0, "Appointment Payment")
                    };
                }

            }
            catch (Exception ex)
            {
                Log.Information("getall Patient at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }


        /// <summary>
        /// Lists the payments of the calling user, taken from the token, each with its service
        /// name.
        /// </summary>
        public Ret GetAppointmentPaymentById(JWT.JwtStatus jwData)
        {
            try
            {
                
                // GroupJoin with DefaultIfEmpty is a left join: a payment with no matching service
                // is still listed, with ServiceName null.
                var res = db.AppointmentPayment.GroupJoin(
                        db.Service,
                        a => a.ServiceId,
                        b => b.ServiceId,
                        (a, lg1) => new { a, lg1 }
                    ).SelectMany(x => x.lg1.DefaultIfEmpty(),
                                (x, y) => new {
                                    x.a.Id, 
                                    x.a.AppointmentId, 
                                    x.a.Amount, 
                                    x.a.TransactionId, 
                                    x.a.Status,
                                    x.a.Response,
                                    x.a.CreatedDate,
                                    x.a.UserId,
                                    x.a.ZohoPaymentId,
                                    x.a.ServiceId,
                                    y.ServiceName
                                }).Where(x => x.UserId == jwData.UserId).ToList();

                // The list is empty rather than null when the user has no payments, so this path
                // still reports success.
                if (res == null)
                {
                    return new Ret
                    {
                        status = false,
                        data = res,
                        message = "Failed to get data."
                    };
                }
                else
                {
                    return new Ret
                    {
                        status = true,
                        data = res,
                        message = "Data loded successfully."
                    };
                }

            }
            catch (Exception ex)
            {
                Log.Information("getall Patient at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }


        /// <summary>
        /// Same left join as GetAppointmentPaymentById, without the user filter, so every payment
        /// is returned.
        /// </summary>
        public Ret GetAllAppointmentPayment()
        {
            try
            {

                var res = db.AppointmentPayment.GroupJoin(
                        db.Service,
                        a => a.ServiceId,
                        b => b.ServiceId,
                        (a, lg1) => new { a, lg1 }
                    ).SelectMany(x => x.lg1.DefaultIfEmpty(),
                                (x, y) => new {
                                    x.a.Id,
                                    x.a.AppointmentId,
                                    x.a.Amount,
                                    x.a.TransactionId,
                                    x.a.Status,
                                    x.a.Response,
                                    x.a.CreatedDate,
                                    x.a.UserId,
                                    x.a.ZohoPaymentId,
                                    x.a.ServiceId,
                                    y.ServiceName
                                }).ToList();

                if (res == null)
                {
                    return new Ret
                    {
                        status = false,
                        data = res,
                        message = "Failed to get data."
                    };
                }
                else
                {
                    return new Ret
                    {
                        status = true,
                        data = res,
                        message = "Data loded successfully."
                    };
                }

            }
            catch (Exception ex)
            {
                Log.Information("getall Patient at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }

        /// <summary>
        /// Driver check-in and check-out; a non-null InTime sets DriverInTime, otherwise OutTime
        /// goes to DriverOutTime even when it is null.
        /// </summary>
        public Ret UpdateDriverInOutTiming(updateTimingEntity obj)
        {
            Ret clsRes;
            try
            {
                string strMsg = "";
                // A missing appointment throws on the assignment below and ends in the no-data
                // failure.
                AppointmentEntity appointment = db.Appointments.Where(x => x.AppointmentId == obj.AppointmentId).FirstOrDefault();

                if (obj.InTime != null)
                {
                    appointment.DriverInTime = obj.InTime;
                    strMsg = @"Check-In done successfully";
                }
                else
                {
                    appointment.DriverOutTime = obj.OutTime;
                    strMsg = @"Check-Out done successfully";
                }

                db.SaveChanges();
                clsRes = new Ret
                {
                    status = true,
                    message = strMsg
                };
            }
            catch (Exception ex)
            {
                clsRes = new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
            return clsRes;
        }

        /// <summary>
        /// Asks ZohoPaymentReceive for the payment modes of the given patient and passes its
        /// status, data and message straight through.
        /// </summary>
        public async Task<Ret> GetZohoPaymentMode(PatientDetails entity)
        {
            try
            {
                ZohoPaymentReceive payment = new ZohoPaymentReceive();
                Ret res = await payment.GetZohoPaymentModes(entity);

                if (res == null)
                {
                    return new Ret
                    {
                        status = false,
                        data = res,
                        message = "Failed to get data."
                    };
                }
                else
                {
                    return new Ret
                    {
                        status = res.status,
                        data = res.data,
                        message = res.message
                    };
                }

            }
            catch (Exception ex)
            {
                Log.Information("getall Patient at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }


        #region "Cancel Appointments"
        /// <summary>
        /// Cancels through a stored procedure that returns rows; an empty result counts as failure.
        /// </summary>
        public Ret CancelAppointments(int AppointmentId, string CancelationReason)
        {
            try
            {
                SqlParameter appointmentId = new SqlParameter("@appointmentId", AppointmentId);
                // A null reason is sent as an empty string so the parameter always carries a
                // value.
                SqlParameter cancelationReason = new SqlParameter("@CancelationReason", CancelationReason == null ? "" : CancelationReason);

                var res = db.hth_CancelAppointments
                                .FromSqlRaw("exec hth_CancelAppointments @appointmentId,@CancelationReason", appointmentId, cancelationReason)
                                .ToList();

                if (res == null || res.Count == 0)
                {
                    return new Ret
                    {
                        status = false,
                        message = "Failed to cancel appointments."
                    };
                }
                else
                {
                    return new Ret
                    {
                        status = true,
                        message = "Appointment cancelled successfully."
                    };
                }
            }
            catch (Exception ex)
            {
                Log.Information("GetAll appointment at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }

        #endregion

        /// <summary>
        /// Sets DriverId on an appointment and returns the updated entity in data; an unknown
        /// appointment gives status false.
        /// </summary>
        public Ret AssignDriver(int appointmentId, int driverId)
        {
            try
            {
                var res = db.Appointments.Where(x => x.AppointmentId == appointmentId).FirstOrDefault();

                if(res != null)
                {
                    res.DriverId = driverId;
                    db.SaveChanges();
                }

                if (res == null)
                {
                    return new Ret
                    {
                        status = false,
                        data = res,
                        message = "Failed to get data."
                    };
                }
                else
                {
                    return new Ret
                    {
                        status = true,
                        data = res,
                        message = "Driver assigned successfully"
                    };
                }

            }
            catch (Exception ex)
            {
                Log.Information("GetAll appointment at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }

        /// <summary>
        /// Marks an appointment done in one step and records the clinician who completed it.
        /// </summary>
        public Ret MarkAsCompleted(updateTimingEntity obj)
        {
            Ret clsRes;
            try
            {
                string strMsg = "";
                AppointmentEntity appointment = db.Appointments.Where(x => x.AppointmentId == obj.AppointmentId).FirstOrDefault();
                
                if (appointment != null)
                {
                    // InTime is set to OutTime as well, so a visit closed this way has a
                    // zero-length duration.
                    appointment.InTime = obj.OutTime;
                    appointment.OutTime = obj.OutTime;
                    appointment.Status = obj.Status;
                    appointment.IsMarkAsCompleted = "Yes";
                    strMsg = @"Appointment completed successfully";
                }

                // The resource row is added whether or not the appointment was found, so an
                // unknown id still gets a clinician row and a success with an empty message.
                AppointmentResourcesEntity entity = new AppointmentResourcesEntity
                {
                    AppointmentId = obj.AppointmentId,
                    ClinicianId = obj.ClinicianId,
                };

                db.AppointmentResources.Add(entity);

                // One SaveChanges commits the appointment update and the new resource row
                // together.
                db.SaveChanges();
                clsRes = new Ret
                {
                    status = true,
                    message = strMsg
                };
            }
            catch (Exception ex)
            {
                clsRes = new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
            return clsRes;
        }


        #region "Upload Consultation Documents Form"
        /// <summary>
        /// Same upload flow as the clinical photo form, storing the file under
        /// ConsultationDocuments.
        /// </summary>
        public Ret UploadConsultationDocuments(ClinicalPhotographyForm entityForm, JWT.JwtStatus jwData)
        {

            try
            {
                string strmsg;
                CommonLogic cm = new CommonLogic();
                string NewFileName = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N");
                string strErr = "";
                ConsultationDocuments entity = new ConsultationDocuments();

                if (entityForm.UploadFile != null)
                {
                    string fileExtension = Path.GetExtension(entityForm.UploadFile.FileName.ToString());
                    NewFileName += fileExtension;
                    if (!Directory.Exists(Path.GetFullPath("Uploads/ConsultationDocuments/")))
                    {
                        Directory.CreateDirectory(Path.GetFullPath("Uploads/ConsultationDocuments/"));
                    }
                    string NewFileNameWithFullPath = Path.GetFullPath("Uploads/ConsultationDocuments/" + NewFileName).Replace("~\\", "");

                    bool uploaded = cm.upload(entityForm.UploadFile, NewFileNameWithFullPath, false);

                    if (!uploaded)
                    {
                        strErr = "Failed to upload image.";
                    }
                }

                if (entityForm.UploadFile == null || strErr != "")
                {
                    return new Ret
                    {
                        status = false,
                        message = FailedSaveMessage()
                    };
                }

                entity.Description = entityForm.Description;
                entity.AppointmentId = entityForm.AppointmentId;
                entity.FileName = NewFileName;
                entity.AddedBy = jwData.UserId;
                entity.CreatedDate = DateTime.Now;


                db.ConsultationDocuments.Add(entity);
                // The message id comes from the form's Id before SaveChanges.
                strmsg = SaveSuccessMessage(entityForm.Id, "Consultation Documents");
                db.SaveChanges();
                return new Ret
                {
                    status = true,
                    message = strmsg,
                };

            }
            catch (Exception ex)
            {
                Log.Information("AppointmentModel UploadConsultationDocuments at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }
        #endregion

        #region "Get Consultation Documents"

        /// <summary>
        /// Returns the consultation documents of one appointment; an Id of 0 with no rows returns
        /// every document instead.
        /// </summary>
        public Ret GetConsultationDocuments(int Id)
        {
            try
            {
                var res = db.ConsultationDocuments
                    .Join(
                        db.Users,
                        a => a.AddedBy,
                        b => b.UserId,
                        (a, b) => new
                        {
                            a.Id,
                            a.AppointmentId,
                            a.FileName,
                            a.Description,
                            a.CreatedDate,
                            a.AddedBy,
                            b.UserName
                        }
                    ).Where(x => x.AppointmentId == Id).ToList();

                // All documents with uploader names; it is fetched on every call but returned only
                // in the Id 0 case.
                var res2 = db.ConsultationDocuments
                    .Join(
                        db.Users,
                        a => a.AddedBy,
                        b => b.UserId,
                        (a, b) => new
                        {
                            a.Id,
                            a.AppointmentId,
                            a.FileName,
                            a.Description,
                            a.CreatedDate,
                            a.AddedBy,
                            b.UserName
                        }
                    ).ToList();

                // Example: Id 0 matches no appointment, so res is empty and res2, the full list,
                // is returned; for any other Id an empty res goes back with status true.
                if (Id == 0 && (res == null || res.Count == 0))
                {
                    return new Ret
                    {
                        status = true,
                        data = res2,
                        message = "Data loded successfully."
                    };
                }
                else
                {
                    return new Ret
                    {
                        status = true,
                        data = res,
                        message = "Data loded successfully."
                    };
                }

            }
            catch (Exception ex)
            {
                Log.Information("GetConsultationDocuments at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }
        #endregion

        /// <summary>
        /// Deletes a consultation document row, then its file if present; an unknown id gives
        /// status true with an empty message.
        /// </summary>
        public Ret DeleteConsultationDocument(int Id)
        {
            try
            {
                string resmsg = "";
                ConsultationDocuments entity = db.ConsultationDocuments.Where(x => x.Id == Id).FirstOrDefault();
                string filePath = Path.GetFullPath("Uploads/ConsultationDocuments/" + entity?.FileName);

                if (entity != null)
                {
                    db.ConsultationDocuments.Remove(entity);
                    db.SaveChanges();

                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }
                    resmsg = "Record deleted successfully.";
                }

                return new Ret
                {
                    status = true,
                    message = resmsg
                };

            }
            catch (Exception ex)
            {
                Log.Information("DeleteConsultationDocument at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = "Something went wrong. Please try again later!!"
                };
            }
        }

        #region "Mail an appointment's patient or clinicians"
        /// <summary>
        /// Sends a mail to one user without blocking the request; users with a null or empty Email
        /// are skipped.
        /// </summary>
        private void MailTo(UserEntity user, string subject, string body)
        {
            if (!string.IsNullOrEmpty(user.Email))
            {
                // Email is stored as Base64 of encrypted bytes, so it is decoded and decrypted on
                // the new thread just before sending; the request returns without waiting for the
                // send.
                Thread t = new Thread(() => sendemail(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(user.Email)), subject, body));
                t.Start();
            }
        }

        /// <summary>
        /// Users assigned as clinicians through AppointmentResources, read straight from the
        /// database so saved changes are reflected.
        /// </summary>
        private List<UserEntity> CliniciansOf(int appointmentId)
        {
            return db.AppointmentResources.Where(x => x.AppointmentId == appointmentId).Join(db.Users, a => a.ClinicianId, b => b.UserId, (a, b) => b).ToList();
        }
        #endregion

        /// <summary>
        /// Inserts a new appointment when AppointmentId is 0, otherwise updates the booking fields
        /// of an existing one; data returns the appointment id.
        /// </summary>
        public Ret SaveAppointment(AppointmentEntity entity, JWT.JwtStatus jwData)
        {
            try
            {
                // Computed from the incoming id before any insert, so a new appointment is worded
                // with id 0.
                string strmsg = SaveSuccessMessage(entity.AppointmentId, "Appointment");
                if (entity.AppointmentId == 0)
                {
                    // A PatientId of 0 means the caller books for themself and their token id is
                    // used.
                    if (entity.PatientId == 0)
                        entity.PatientId = jwData.UserId;
                    // The patient is loaded before anything is written; if the row is missing,
                    // UserName throws and nothing is inserted.
                    UserEntity patient = db.Users.Where(x => x.UserId == entity.PatientId).FirstOrDefault();
                    string patientName = patient.UserName;

                    entity.AddedBy = jwData.UserId;
                    entity.CreatedDate = DateTime.Now;
                    db.Appointments.Add(entity);
                    // The appointment must be saved before the invoice, mail and notification,
                    // which all use the saved record and its id.
                    db.SaveChanges();

                    // Runs synchronously; if it throws, the appointment is already stored while
                    // the Ret reports failure.
                    invoice.SaveInvoice(entity);

                    string portfolioName = db.Portfolio.Where(x => x.PortfolioId == entity.PortfolioId).Select(x => x.PortfolioName).FirstOrDefault();
                    MailTo(patient, "Appointment Request", MailContentForAppointmentConsent(patientName, entity.AppointmentId, entity.TotalAppointmentCost ?? 0, entity.PaymentType, portfolioName));
                    // The notification is stored after the mail thread has started, and its save
                    // also commits anything else pending on the context.
                    SaveNotifications("Appointment", "Your appointment request is created successfully.", "Appointment request is created for " + patientName + ".", entity.PatientId, "");
                }
                else
                {
                    // On update only the booking fields below change; status, times, patient and
                    // resources stay as stored, and a missing id throws into the catch.
                    AppointmentEntity exist = db.Appointments.Where(x => x.AppointmentId == entity.AppointmentId).FirstOrDefault();
                    exist.ServiceId = entity.ServiceId;
                    exist.PortfolioId = entity.PortfolioId;
                    exist.TeleConsultation = entity.TeleConsultation;
                    exist.PreferredDate = entity.PreferredDate;
                    exist.PreferredTime = entity.PreferredTime;
                    exist.PreferredGender = entity.PreferredGender;
                    exist.Address = entity.Address;
                    exist.Lat = entity.Lat;
                    exist.Lng = entity.Lng;
                    exist.PaymentType = entity.PaymentType;
                    exist.AppointmentCost = entity.AppointmentCost;
                    exist.TotalAppointmentCost = entity.TotalAppointmentCost;
                    exist.UpdatedDate = DateTime.Now;
                    db.SaveChanges();
                }

                return new Ret
                {
                    status = true,
                    message = strmsg,
                    data = entity.AppointmentId
                };
            }
            catch (Exception ex)
            {
                Log.Information("Save appointment at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }

        /// <summary>
        /// Reads one appointment from the AppointmentInfo view with its clinician list; an unknown
        /// id gives status false with an empty object.
        /// </summary>
        public Ret GetById(int Id)
        {
            try
            {
                SqlParameter AppointmentId = new SqlParameter("@AppointmentId", Id);

                // Raw SELECT mapped onto the same set as the role procedure; AsEnumerable makes
                // FirstOrDefault take the first row in memory instead of composing it into the
                // SQL.
                AllAppointmentInfo res = db.hth_GetAllAppointmentsByRole
                                .FromSqlRaw("SELECT * FROM AppointmentInfo WHERE AppointmentId = @AppointmentId", AppointmentId)
                                .AsEnumerable().FirstOrDefault();
                if (res == null)
                {
                    return new Ret
                    {
                        status = false,
                        message = NoDataMessage(),
                        data = new { }
                    };
                }

                // Unlike GetAll, the clinician list here is filtered to this appointment, in
                // assignment order.
                var res2 = db.AppointmentResources.Where(x => x.AppointmentId == Id).Join(db.Users, a => a.ClinicianId, b => b.UserId, (a, b) => new
                {
                    a.Id,
                    a.AppointmentId,
                    a.ClinicianId,
                    ClinicianName = b.UserName
                }).OrderBy(x => x.Id).ToList();

                return new Ret
                {
                    status = true,
                    message = FetchMessage(res, "Appointment"),
                    data = new { res, res2 }
                };
            }
            catch (Exception ex)
            {
                return new Ret
                {
                    status = false,
                    message = NoDataMessage()
                };
            }
        }

        /// <summary>
        /// Reschedules an appointment, then mails the patient and every assigned clinician and
        /// stores a notification.
        /// </summary>
        public Ret UpdateTiming(updateTimingEntity entity, JWT.JwtStatus jwData)
        {
            try
            {
                AppointmentEntity appointment = db.Appointments.Where(x => x.AppointmentId == entity.AppointmentId).FirstOrDefault();
                appointment.StartTime = entity.startTime;
                appointment.EndTime = entity.endTime;
                appointment.UpdatedDate = DateTime.Now;
                // Times are saved before any mail is built, so a failure while mailing still
                // leaves the new times stored.
                db.SaveChanges();

                // The new start is reparsed to build the texts: a start of 14:30 gives the time
                // 02:30 PM and the date in yyyy-MM-dd, which the clinician body later shows day
                // first.
                DateTime start = Convert.ToDateTime(entity.startTime);
                string date = start.ToString("yyyy-MM-dd");
                string time = start.ToString("hh:mm tt");
                UserEntity patient = db.Users.Where(x => x.UserId == appointment.PatientId).FirstOrDefault();
                MailTo(patient, "Appointment Rescheduled", MailContentForAppointmentTimeChangeForPatient(patient.UserName, date, time, appointment.TeleConsultation, appointment.AppointmentId));
                // Every currently assigned clinician gets the notice, each mail on its own thread
                // through MailTo.
                foreach (UserEntity clinician in CliniciansOf(appointment.AppointmentId))
                {
                    MailTo(clinician, "Appointment Rescheduled", MailContentForAppointmentTimeChangeForPhy(clinician.UserName, patient.UserName, date, time, appointment.TeleConsultation, appointment.AppointmentId));
                }
                SaveNotifications("Appointment", "Your appointment is rescheduled to " + date + " at " + time + ".", "Appointment of " + patient.UserName + " is rescheduled to " + date + " at " + time + ".", appointment.PatientId, "");

                return new Ret
                {
                    status = true,
                    message = "Appointment rescheduled successfully."
                };
            }
            catch (Exception ex)
            {
                Log.Information("Reschedule appointment at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }

        /// <summary>
        /// Saves schedule, driver, status and charges of an appointment and replaces its clinician
        /// list, then mails the patient and only the newly added clinicians.
        /// </summary>
        public Ret AddAppointmentResources(AppointmentResourceInfo entity, JWT.JwtStatus jwData)
        {
            try
            {
                AppointmentEntity appointment = db.Appointments.Where(x => x.AppointmentId == entity.AppointmentId).FirstOrDefault();
                appointment.StartTime = entity.StartTime;
                appointment.EndTime = entity.EndTime;
                appointment.DriverId = entity.DriverId;
                appointment.Status = entity.Status;
                appointment.AdditionalCharges = entity.AdditionalCharges;
                appointment.AdditionalChargesReason = entity.AdditionalChargesReason;
                // The total is rebuilt from the base cost each time, nulls counting as 0: cost 200
                // with additional charges 50 gives 250, and a later call with 0 sets it back to
                // 200.
                appointment.TotalAppointmentCost = (appointment.AppointmentCost ?? 0) + (entity.AdditionalCharges ?? 0);
                appointment.UpdatedDate = DateTime.Now;

                List<AppointmentResourcesEntity> assigned = db.AppointmentResources.Where(x => x.AppointmentId == entity.AppointmentId).ToList();
                // Computed before the old rows are removed: assigned {4, 7} and posted {7, 9} give
                // {9}, so clinician 7 is not mailed again; Except also drops duplicate ids.
                List<int> newClinicianIds = entity.Resources.Select(x => x.ClinicianId).Except(assigned.Select(x => x.ClinicianId)).ToList();
                // The whole set is replaced rather than diffed, and removal and insert are
                // committed together by the SaveChanges below.
                db.AppointmentResources.RemoveRange(assigned);
                db.AppointmentResources.AddRange(entity.Resources.Select(x => new AppointmentResourcesEntity { AppointmentId = entity.AppointmentId, ClinicianId = x.ClinicianId }));
                db.SaveChanges();

                DateTime start = Convert.ToDateTime(entity.StartTime);
                string date = start.ToString("yyyy-MM-dd");
                string time = start.ToString("hh:mm tt");
                UserEntity patient = db.Users.Where(x => x.UserId == appointment.PatientId).FirstOrDefault();
                // Read after the save, so it holds the posted clinicians; all of their names go
                // into the patient's confirmation, joined with commas.
                List<UserEntity> clinicians = CliniciansOf(appointment.AppointmentId);
                MailTo(patient, "Appointment Confirmed", MailContentForBooked(patient.UserName, string.Join(", ", clinicians.Select(x => x.UserName)), date, time, "appointment booking", appointment.TeleConsultation, appointment.AppointmentId));
                // Only clinicians whose ids were not assigned before the call get the
                // new-appointment mail.
                foreach (UserEntity clinician in clinicians.Where(x => newClinicianIds.Contains(x.UserId)))
                {
                    MailTo(clinician, "New Appointment", MailContentForPhysicianChange(patient.UserName, clinician.UserName, date, time, appointment.TeleConsultation, appointment.AppointmentId));
                }

                return new Ret
                {
                    status = true,
                    message = "Appointment resources saved successfully."
                };
            }
            catch (Exception ex)
            {
                Log.Information("Appointment resources at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }

        // PKG_CREATE_APPOINTMENTS_FOR_PACKAGE's work, done here: reading the booking's JSON and adding days to a date can't be written in SQL that both SQL Server and its stand-in run.
        // jsonString is the booking (an appointment with PackageId, PreferredDate the package's first day); each service of the package becomes an appointment on its VisitDay (day 1 = PreferredDate).
        public Ret SavePackageAppointmentado(PackageAppointment entity, JWT.JwtStatus jwData)
        {
            try
            {
                // The raw booking text is kept and deserialized again for every service, so each
                // new appointment is a separate object that carries all booking fields.
                string booking = entity.jsonString.ToString();
                // Value throws when the booking has no PackageId, which ends in the save-failure
                // response.
                int packageId = Newtonsoft.Json.JsonConvert.DeserializeObject<AppointmentEntity>(booking).PackageId.Value;
                // ToList runs the package query first, so the Select below builds the appointments
                // in memory; ordering by id fixes the order in which rows are added and their ids
                // returned.
                List<AppointmentEntity> appointments = db.PackageServices.Where(x => x.PackageId == packageId).OrderBy(x => x.id).ToList().Select(x =>
                {
                    AppointmentEntity appointment = Newtonsoft.Json.JsonConvert.DeserializeObject<AppointmentEntity>(booking);
                    appointment.ServiceId = x.ServiceId;
                    appointment.TeleConsultation = x.TeleConsultation;
                    // Day offsets count from 1: VisitDay 1 keeps the preferred date, VisitDay 3
                    // moves it two days later; the result is stored back as yyyy-MM-dd text.
                    appointment.PreferredDate = Convert.ToDateTime(appointment.PreferredDate).AddDays(Convert.ToInt32(x.VisitDay) - 1).ToString("yyyy-MM-dd");
                    // As in SaveAppointment, a booking without a patient is made for the caller.
                    appointment.PatientId = appointment.PatientId == 0 ? jwData.UserId : appointment.PatientId;
                    appointment.AddedBy = jwData.UserId;
                    appointment.CreatedDate = DateTime.Now;
                    return appointment;
                }).ToList();

                // A package with no services saves nothing and reports no data.
                if (appointments.Count == 0)
                {
                    return new Ret
                    {
                        status = false,
                        message = NoDataMessage()
                    };
                }

                // All appointments of the package are inserted in one SaveChanges, so either the
                // whole package is booked or none of it; no invoice, mail or notification is
                // raised here.
                db.Appointments.AddRange(appointments);
                db.SaveChanges();

                // data lists the new appointment ids in package order, read from the entities
                // after SaveChanges has filled in their keys.
                return new Ret
                {
                    status = true,
                    message = SaveSuccessMessage(0, "Package Appointments"),
                    data = appointments.Select(x => x.AppointmentId).ToList()
                };
            }
            catch (Exception ex)
            {
                Log.Information("Package appointments at " + DateTime.Now.ToString() + " message " + ex.Message.ToString());
                return new Ret
                {
                    status = false,
                    message = FailedSaveMessage()
                };
            }
        }
    }
}
