/*
 * Stores, fetches and lists ambulance drivers, where each driver is a Users row paired with a
 * Driver row through UserId. Save either creates both rows and sends the generated login details
 * over WhatsApp, or updates the existing pair in place. GetById and GetAll join Driver to Users to
 * return driver fields together with the user's name and status. Every method returns a Ret,
 * catches its exceptions, and reports failure through status = false instead of throwing.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;

namespace DORNEVIO.Models
{
    public class DriverModel : MasterModel
    {
        /// <summary>
        /// One context per model instance, so all calls on the same instance share its change
        /// tracking, and any entity loaded earlier stays tracked until SaveChanges.
        /// </summary>
        DornevioDbContext db = new DornevioDbContext();

        /// <summary>
        /// A UserId of 0 means create; any other value means update the user with that id and its
        /// driver row. A mobile number already held by another user stops either path early with
        /// status false, before anything is written.
        /// </summary>
        public Ret Save(DriverClass driverclass, JWT.JwtStatus jwData)
        {
            try
            {
                var responseMsg = "";
                // Built before branching, while driverclass.UserId still tells create (0) from
                // update.
                responseMsg = SaveSuccessMessage(driverclass.UserId, "Driver");

                if (driverclass.UserId == 0)
                {
                    // Mobile is compared exactly as received, which is the Base64 form decoded
                    // further down, so the stored value must be in that same form for a duplicate
                    // to be found.
                    var extuser = db.Users.Where(x => x.Mobile == driverclass.Mobile).FirstOrDefault();
                    if (extuser != null)
                    {
                        return new Ret { status = false, message = "User already exist with this mobile number." };
                    }
                    else
                    {
                        var users = new UserEntity();
                        users.UserName = driverclass.DriverName;
                        users.Mobile = driverclass.Mobile;
                        users.Email = "";
                        users.RoleId = 11;
                        // The plain password is kept only for the WhatsApp message; the user row
                        // stores the output of CommonLogic.Encrypt.
                        string password = CommonLogic.NewPassword();
                        users.Password = CommonLogic.Encrypt(password);
                        users.AddedBy = jwData.UserId;
                        users.CreatedDate = DateTime.Now;
                        db.Users.Add(users);
                        // Committed here so the new user's generated key is on users.UserId before
                        // the driver row below refers to it.
                        db.SaveChanges();

                        var driver = new DriverEntity();
                        driver.DrivingLicenceNumber = driverclass.DrivingLicenceNumber;
                        driver.ValidityDate = driverclass.ValidityDate;
                        driver.LiecenceType = driverclass.LiecenceType;
                        driver.AmbulanceId = driverclass.AmbulanceId;
                        driver.UserId = users.UserId;
                        driver.AddedBy = jwData.UserId;
                        driver.CreatedDate = DateTime.Now;
                        db.Driver.Add(driver);
                        db.SaveChanges();
                        // The incoming Mobile is Base64 text that is decrypted to get the number
                        // the message is sent to, and that number is also sent as the username.
                        string mobile = CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(driverclass.Mobile));
                        WhatsappModel.SendToWhatsapp(mobile, "Dear " + driverclass.DriverName + ",\nYour profile is created with following credentials: \nusername: " + mobile + "\npassword: " + password);
                    }
                }
                else
                {
                    // The user being edited is left out, so keeping one's own number is not
                    // reported as a duplicate.
                    var extuser = db.Users.Where(x => x.Mobile == driverclass.Mobile && x.UserId != driverclass.UserId).FirstOrDefault();
                    if (extuser != null)
                    {
                        return new Ret { status = false, message = "User already exist with this mobile number." };
                    }
                    else
                    {
                        // If no user has this UserId, or it has no driver row, the matching
                        // updates are skipped and success is still returned.
                        var user = db.Users.Where(x => x.UserId == driverclass.UserId).FirstOrDefault();
                        if (user != null)
                        {
                            user.UserName = driverclass.DriverName;
                            user.Mobile = driverclass.Mobile;
                            user.UpdatedBy = jwData.UserId;
                            user.UpdatedDate = DateTime.Now;

                            var driver = db.Driver.Where(x => x.UserId == driverclass.UserId).FirstOrDefault();
                            if(driver!=null)
                            {
                                driver.DrivingLicenceNumber = driverclass.DrivingLicenceNumber;
                                driver.ValidityDate = driverclass.ValidityDate;
                                driver.LiecenceType = driverclass.LiecenceType;
                                driver.AmbulanceId = driverclass.AmbulanceId;
                                driver.UpdatedDate = DateTime.Now;
                            }
                        }
                    }
                }

                // On the update path this single call writes the user and driver edits together;
                // on the create path both rows were already committed above.
                db.SaveChanges();

                return new Ret { status = true, message = responseMsg };
            }
            catch (Exception ex)
            {
                // An exception thrown by the WhatsApp send arrives here after both rows are
                // committed, so the caller gets a failure while the driver exists.
                Serilog.Log.Information("Save Driver at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }

        /// <summary>
        /// Id is matched against UserId, not DriverId; when a user has several driver rows,
        /// ordering by DriverId descending returns the one with the highest id.
        /// </summary>
        public Ret GetById(int Id)
        {
            try
            {
                var toget = db.Driver.Join(db.Users, a => a.UserId, b => b.UserId, (a, b) => new
                {
                    a.DriverId,
                    a.DrivingLicenceNumber,
                    a.LiecenceType,
                    a.ValidityDate,
                    a.AmbulanceId,
                    a.UserId,
                    b.UserName,
                    b.Status

                }).Where(x => x.UserId == Id).OrderByDescending(x => x.DriverId).FirstOrDefault();


                // When no row matches, data is an empty object rather than null.
                return new Ret { status = true, message = FetchMessage(toget, "Driver"), data = toget ?? (object)new { } };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

        public Ret GetAll()
        {
            try
            {
                // Users whose Status is "Deleted" are dropped before the join, so their drivers
                // are left out; rows come back sorted by name.
                var togetall = db.Driver.Join(db.Users.Where(x => x.Status != "Deleted"), a => a.UserId, b => b.UserId, (a, b) => new
                {
                    a.DriverId,
                    a.DrivingLicenceNumber,
                    a.LiecenceType,
                    a.ValidityDate,
                    a.AmbulanceId,
                    a.UserId,
                    DriverName = b.UserName,
                    b.Mobile,
                    b.Image,
                    b.Status
                }).OrderBy(x => x.DriverName).ToList();

                return new Ret { status = true, message = FetchMessage(togetall, "Driver"), data = togetall ?? (object)new { } };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
    }
}
