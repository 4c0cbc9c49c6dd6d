using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Helpers.JWT;

namespace DORNEVIO.Models
{
    public class AuthenticationModel : MasterModel
    {
        DornevioDbContext db = new DornevioDbContext();

        // e-mail or mobile as callers send them (encrypted, base64), and the plain password
        public Ret Login(LoginEntity entity, JwtSettings jwtSettings)
        {
            try
            {
                string password = CommonLogic.Encrypt(entity.Password);
                var user = db.Users.Where(x => ((entity.Email != "" && x.Email == entity.Email) || (entity.Mobile != "" && x.Mobile == entity.Mobile))
                    && x.Password == password && x.Status == "Active").FirstOrDefault();
                if (user == null)
                {
                    return new Ret { status = false, message = "Invalid login credentials." };
                }

                var token = JwtHelpers.JwtHelpers.GenTokenkey(new TokenEntity
                {
                    Id = user.UserId,
                    UserName = user.UserName ?? "",
                    EmailId = user.Email ?? "",
                    Mobile = user.Mobile ?? "",
                    RoleId = user.RoleId
                }, jwtSettings);
                return new Ret { status = true, message = "Logged in successfully.", data = token };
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
                if (user == null || user.Password != CommonLogic.Encrypt(entity.CurrentPassword))
                {
                    return new Ret { status = false, message = "Current password is incorrect." };
                }

                user.Password = CommonLogic.Encrypt(entity.NewPassword);
                user.IsPasswordChange = true;
                user.UpdatedBy = jwData.UserId;
                user.UpdatedDate = DateTime.Now;
                db.SaveChanges();
                return new Ret { status = true, message = SaveSuccessMessage(user.UserId, "Password") };
            }
            catch (Exception ex)
            {
                Serilog.Log.Information("Update password at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }

        public Ret GetMailById(string email, string mobile, string serverName)
        {
            throw new NotImplementedException("The forgotten-password mail comes with the messages-and-billing issue.");
        }

        public Ret SetPassword(PasswordClass entity)
        {
            throw new NotImplementedException("The forgotten-password mail comes with the messages-and-billing issue.");
        }
    }
}
