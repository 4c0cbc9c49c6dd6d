/*
 * Serves a set of general lookups and small updates: country and language lists, "Patient
 * Registration" notifications and who has read them, a global favourite medicine list, the audit
 * log, a rewrite of one user's email and mobile fields, and a login check. Each method runs its
 * query against one shared context, commits where it writes, and wraps the outcome in a Ret with
 * status, message and data. Exceptions are logged through Serilog and turned into status false
 * with a generic message. The favourite medicine rows are not filtered by user, so every caller
 * reads and replaces the same list.
 */
using Microsoft.AspNetCore.Mvc;
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;


namespace DORNEVIO.Models
{
    public class HomeModel : MasterModel
    {
        /// <summary>
        /// A single context for the instance's lifetime, so entities loaded by one call are still
        /// tracked in later calls on the same instance.
        /// </summary>
        DornevioDbContext db = new DornevioDbContext();

        public Ret GetCountryList()
        {
            try
            {
                // Countries come back in table order, while languages below are sorted by name.
                List<CountryEntity> toget = db.Country.ToList();
                if (toget == null)
                {
                    return new Ret { status = false, data = toget, message = "Failed to get data." };
                }

                return new Ret { status = true, data = toget, message = "Data loded successfully." };
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Information("getall Patient at " + System.DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = "Something went wrong. Please try again later!!" };
            }
        }

    public Ret GetLanguageList()
    {
        try
        {
            List<LanguageEntity> toget = db.Language.OrderBy(x => x.LanguageName).ToList();
            if (toget == null)
            {
                return new Ret { status = false, data = toget, message = "Failed to get data." };
            }

            return new Ret { status = true, data = toget, message = "Data loded successfully." };
        }
        catch (System.Exception ex)
        {
            Serilog.Log.Information("getall Patient at " + System.DateTime.Now.ToString() + " message " + ex.Message);
            return new Ret { status = false, message = "Something went wrong. Please try again later!!" };
        }
    }
    
    public Ret GetNotifications(JWT.JwtStatus jwData)
        {
            try
            {
                var toget = new object();

                // Roles 4 and 5 only see notifications addressed to their own UserId; every other
                // role sees all of them. Both lists are newest first by NotificationId.
                if(jwData.RoleId==4 || jwData.RoleId == 5)
                     toget = db.Notifications.Where(x=>x.UserId == jwData.UserId && x.Type == "Patient Registration").OrderByDescending(x => x.NotificationId).ToList();
                else
                    toget = db.Notifications.Where(x=>x.Type == "Patient Registration").OrderByDescending(x => x.NotificationId).ToList();

                if (toget == null)
                {
                    return new Ret { status = false, data = toget, message = "Failed to get data." };
                }

                return new Ret { status = true, data = toget, message = "Data loded successfully." };
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Information("getall Patient at " + System.DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = "Something went wrong. Please try again later!!" };
            }
        }
        /// <summary>
        /// Records the caller as a reader of a notification by appending their UserId to IsRead; an
        /// unknown Id changes nothing and returns status false.
        /// </summary>
        public Ret UpdateRedNotifications(int Id, JWT.JwtStatus jwData)
        {
            try
            {
                var toget = db.Notifications.Where(x => x.NotificationId == Id).FirstOrDefault();
                if (toget != null)
                {
                    // IsRead is a comma-separated list of reader ids with no duplicate check: user
                    // 7 reading a fresh notification gives "7", user 9 then gives "7,9", and user
                    // 7 again gives "7,9,7".
                    if (toget.IsRead == null)
                        toget.IsRead = jwData.UserId.ToString();
                    else
                        toget.IsRead = toget.IsRead + "," + jwData.UserId.ToString();
                    db.SaveChanges();
                }

                if (toget == null)
                {
                    return new Ret { status = false, data = toget, message = "Failed to get data." };
                }

                return new Ret { status = true, data = toget, message = "Data loded successfully." };
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Information("getall Patient at " + System.DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = "Something went wrong. Please try again later!!" };
            }
        }

        /// <summary>
        /// Replaces the whole favourite list, for all users, with the ids in entity.MedicineIds.
        /// </summary>
        public Ret SaveFavouriteMedicine(FavouriteMedicineInfo entity, JWT.JwtStatus jwdata)
        {
            try
            {
                var toget = db.FavouriteMedicine.ToList();

                if (toget.Count > 0)
                {
                    db.FavouriteMedicine.RemoveRange(toget);
                    // The delete is committed on its own, so if a later id fails to parse the old
                    // list is already gone and the new one is never saved.
                    db.SaveChanges();
                }

                // "3,8" yields two rows for medicines 3 and 8; an empty string or a non-numeric
                // entry makes Convert.ToInt32 throw, which lands in the catch.
                string[] arrList = entity.MedicineIds.ToString().Split(',');
                foreach (string val in arrList)
                {
                    FavouriteMedicineEntity items = new FavouriteMedicineEntity();
                    items.MedicineId = Convert.ToInt32(val);
                    items.AddedBy = jwdata.UserId;
                    items.CreatedDate = DateTime.Now;
                    db.FavouriteMedicine.Add(items);
                }

                db.SaveChanges();

                return new Ret { status = true, message = SaveSuccessMessage(0,"Favourite Medicine") };
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Information("getall Patient at " + System.DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = "Something went wrong. Please try again later!!" };
            }
        }

        public Ret GetFavouriteMedicine()
        {
            try
            {
                // Inner join, so a favourite whose MedicineId has no Medicine row is left out of
                // the result.
                var toget = db.FavouriteMedicine.Join(db.Medicine, a => a.MedicineId, b => b.MedicineId, (a, b) => new
                {
                    a.MedicineId,
                    b.MedicineName,
                    a.AddedBy,
                    a.CreatedDate
                }).ToList();

                return new Ret { status = true, message = FetchMessage(toget, "Favourite Medicine"), data = toget };
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Information("get Favourite Medicine at " + System.DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = "Something went wrong. Please try again later!!" };
            }
        }

        /// <summary>
        /// Toggles one medicine: called with 5 when it is absent adds it, and called again removes
        /// it.
        /// </summary>
        public Ret AddRemoveFavouriteMedicine(int Id, JWT.JwtStatus jwdata)
        {
            try
            {
                var toget = db.FavouriteMedicine.Where(x => x.MedicineId == Id).ToList();


                if (toget.Count == 0)
                {
                    var items = new FavouriteMedicineEntity();
                    items.MedicineId = Id;
                    items.AddedBy = jwdata.UserId;
                    items.CreatedDate = DateTime.Now;
                    db.FavouriteMedicine.Add(items);
                }
                else
                {
                    // Removes every row for that medicine, so duplicate entries are cleared at
                    // once.
                    db.FavouriteMedicine.RemoveRange(toget);
                }

                db.SaveChanges();
                return new Ret { status = true, message = SaveSuccessMessage(0, "Favourite Medicine") };
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Information("getall Patient at " + System.DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = "Something went wrong. Please try again later!!" };
            }
        }

        /// <summary>
        /// Overwrites Email and Mobile of the user with this Id with fixed values, each encrypted
        /// and then Base64 encoded, the same form DriverModel.Save decodes with FromBase64String
        /// and DecryptStringFromBytes; if no user matches, nothing changes and success is still
        /// returned.
        /// </summary>
        public Ret UpdateEncryptedData(int Id)
        {
            try
            {
                var toget = db.Users.Where(x=>x.UserId == Id).ToList();

                foreach (UserEntity item in toget)
                {
                    byte[] encrypted = CommonLogic.EncryptStringToBytes("user@mail.example");
                    byte[] encryptedmobile = CommonLogic.EncryptStringToBytes("5550100000");

                    item.Email = Convert.ToBase64String(encrypted);
                    item.Mobile = Convert.ToBase64String(encryptedmobile);
                }
                db.SaveChanges();

                return new Ret { status = true, message = SaveSuccessMessage(0, "Favourite Medicine") };
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Information("getall Patient at " + System.DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = "Something went wrong. Please try again later!!" };
            }
        }


        public Ret GetAuditLog()
        {
            try
            {
                // Loads the whole table with no ordering or paging.
                var toget = db.AuditLog.ToList();


                return new Ret { status = true, message = FetchMessage(toget, "Audit Log"), data = toget };
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Information("getall Patient at " + System.DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = "Something went wrong. Please try again later!!" };
            }
        }

        /// <summary>
        /// Finds the user whose Email equals the given value exactly and whose stored Password
        /// equals CommonLogic.Encrypt of the supplied password, so a match depends on Encrypt
        /// giving the same output for the same input.
        /// </summary>
        public Ret LoginTest(LoginEntity entity)
        {
            try
            {
                string password = CommonLogic.Encrypt(entity.Password);
                var userData = db.Users.Where(x => x.Email == entity.Email && x.Password == password).FirstOrDefault();
                if (userData == null)
                    return new Ret { status = false, message = "Invalid login credentials." };

                var userJson = JsonConvert.SerializeObject(userData);

      
                UserEntity deserialized = JsonConvert.DeserializeObject<UserEntity>(userJson);
                // The user is serialised to JSON and that JSON is encrypted into bytes, which go
                // back to the caller beside the user row.
                var encyrptedData = CommonLogic.EncryptStringToBytes(userJson);
                var decryptedJson = CommonLogic.DecryptStringFromBytes(encyrptedData);
           

                return new Ret {
                    status = true, 
                    message = "Logged in successfully.",
                    data =  new {patient=userData,encrypttext = encyrptedData} };
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Information(" Error " + System.DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = "Failed to login." };
            }
        }
    }
}
