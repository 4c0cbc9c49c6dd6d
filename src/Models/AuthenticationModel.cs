/*
 * Handles sign-in and passwords against the Users table. Login matches credentials and issues a
 * token, and UpdatePassword changes the password of the token's user. A reset takes two calls:
 * GetMailById mails a link with a token whose audience has SetPasswordPurpose appended, and
 * SetPassword accepts only such a token before storing the new password. Passwords are stored as
 * CommonLogic.Encrypt output and compared in that form.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Helpers.JWT;

namespace DORNEVIO.Models
{
    public class AuthenticationModel : MasterModel
    {
        DornevioDbContext db = new DornevioDbContext();
        // the audience of a set-password token ends with this, so that it is no login token and a login token doesn't set a password
        const string SetPasswordPurpose = "/SetPassword";

        // e-mail or mobile as callers send them (encrypted, base64), and the plain password
        public Ret Login(LoginEntity entity, JwtSettings jwtSettings)
        {
            try
            {
                // The stored column holds Encrypt output, so the plain input is encrypted once and
                // compared as is.
                string password = CommonLogic.Encrypt(entity.Password);
                // An empty Email or Mobile disables its own branch. With Email "", only the mobile
                // can match, and with both empty no user is found. Only rows whose Status is
                // "Active" qualify.
                var user = db.Users.Where(x => ((entity.Email != "" && x.Email == entity.Email) || (entity.Mobile != "" && x.Mobile == entity.Mobile))
                    && x.Password == password && x.Status == "Active").FirstOrDefault();
                if (user == null)
                {
                    return new Ret { status = false, message = "Invalid login credentials." };
                }

                return new Ret { status = true, message = "Logged in successfully.", data = NewToken(user, jwtSettings) };
            }
            catch (Exception ex)
            {
                Serilog.Log.Information("Login at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = "Failed to login." };
            }
        }

        public Ret UpdatePassword(UpdatePasswordEntity entity, JwtStatus jwData)
        {
            try
            {
                var user = db.Users.Where(x => x.UserId == jwData.UserId).FirstOrDefault();
                // A missing user and a wrong current password get the same reply.
                if (user == null || user.Password != CommonLogic.Encrypt(entity.CurrentPassword))
                {
                    return new Ret { status = false, message = "Current password is incorrect." };
                }

                user.Password = CommonLogic.Encrypt(entity.NewPassword);
                user.IsPasswordChange = true;
                user.UpdatedBy = jwData.UserId;
                user.UpdatedDate = DateTime.Now;
                db.SaveChanges();
                // The id of a stored row is passed, so for any nonzero id this reads "Password
                // updated successfully.".
                return new Ret { status = true, message = SaveSuccessMessage(user.UserId, "Password") };
            }
            catch (Exception ex)
            {
                Serilog.Log.Information("Update password at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }

        // e-mail or mobile as callers send them; the mail links to serverName with a token that SetPassword takes
        public Ret GetMailById(string email, string mobile, string serverName)
        {
            try
            {
                // Unlike Login, a null value as well as an empty one disables its branch here.
                var user = db.Users.Where(x => (!string.IsNullOrEmpty(email) && x.Email == email) || (!string.IsNullOrEmpty(mobile) && x.Mobile == mobile)).FirstOrDefault();
                if (user == null)
                {
                    return new Ret { status = false, message = "No user found with this e-mail or mobile." };
                }
                // The link goes only by e-mail, so an address is required even when the user was
                // found by mobile.
                if (string.IsNullOrEmpty(user.Email))
                {
                    return new Ret { status = false, message = "No e-mail address is registered for this user." };
                }

                JwtSettings jwtSettings = CommonLogic.GetConfiguration().GetSection("JwtSettings").Get<JwtSettings>();
                // Get binds a fresh JwtSettings, so appending the purpose changes only this
                // token's audience. For example, an audience A becomes A/SetPassword, which
                // CheckToken without that purpose rejects.
                jwtSettings.ValidAudience += SetPasswordPurpose;
                var token = NewToken(user, jwtSettings);
                string br = "<br />";
                string body = "Dear " + user.UserName + "," + br + br
                    + "Please click on the below link to set your password:" + br
                    + "Link: " + serverName + "?token=" + Uri.EscapeDataString(token.Token) + br + br
                    + "Auto Generated Email" + br + "Renvovan" + br;
                // The stored e-mail is base64 of encrypted bytes and is decrypted to the plain
                // address before sending, while the empty cc and bcc are skipped by SendMail.
                new SendMail().SendEmailWithTemplate(CommonLogic.DecryptStringFromBytes(Convert.FromBase64String(user.Email)), "", "Set your password", body, "", "");
                return new Ret { status = true, message = MailSentMessage() };
            }
            catch (Exception ex)
            {
                Serilog.Log.Information("Send mail to set password at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = "Failed to send mail. Please try again later!!" };
            }
        }

        public Ret SetPassword(PasswordClass entity)
        {
            try
            {
                // Checking with the same purpose accepts only tokens issued by GetMailById. A
                // failed check is returned unchanged, so the caller sees the expired or
                // invalid-token message.
                Ret tokenStatus = CheckToken(entity.Token, SetPasswordPurpose);
                if (!tokenStatus.status)
                {
                    return tokenStatus;
                }

                int userId = tokenStatus.data.UserId;
                // If no row has this id, the null user throws at the next step and the catch
                // returns the failed-save message.
                var user = db.Users.Where(x => x.UserId == userId).FirstOrDefault();
                user.Password = CommonLogic.Encrypt(entity.Password);
                user.IsPasswordChange = true;
                user.UpdatedDate = DateTime.Now;
                db.SaveChanges();
                return new Ret { status = true, message = SaveSuccessMessage(user.UserId, "Password") };
            }
            catch (Exception ex)
            {
                Serilog.Log.Information("Set password at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }

        private static TokenEntity NewToken(UserEntity user, JwtSettings jwtSettings)
        {
            // A null name, e-mail or mobile is passed on as an empty string.
            return JwtHelpers.JwtHelpers.GenTokenkey(new TokenEntity
            {
                Id = user.UserId,
                UserName = user.UserName ?? "",
                EmailId = user.Email ?? "",
                Mobile = user.Mobile ?? "",
                RoleId = user.RoleId
            }, jwtSettings);
        }
    }
}
