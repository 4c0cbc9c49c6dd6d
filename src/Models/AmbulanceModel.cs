/*
 * Saves and reads Ambulance rows through a DornevioDbContext owned by each model instance, and
 * wraps each outcome in a Ret with a message from MasterModel.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Helpers.JWT;

namespace DORNEVIO.Models
{
    public class AmbulanceModel : MasterModel
    {
        DornevioDbContext db = new DornevioDbContext();

        public Ret Save(AmbulanceEntity entity, JwtStatus jwtData)
        {
            try
            {
                // AddedBy and UpdatedDate are set on every save. On update, Update marks every
                // column modified, and AddedBy is then excluded so the stored creator is kept.
                entity.AddedBy = jwtData.UserId;
                entity.UpdatedDate = DateTime.Now;
                if (entity.AmbulanceId == 0)
                {
                    db.Ambulance.Add(entity);
                }
                else
                {
                    db.Ambulance.Update(entity);
                    db.Entry(entity).Property(x => x.AddedBy).IsModified = false;
                }
                // The message is built before SaveChanges, which fills in a generated AmbulanceId
                // on insert and would turn "saved" into "updated".
                var message = SaveSuccessMessage(entity.AmbulanceId, "Ambulance");
                db.SaveChanges();
                return new Ret { status = true, message = message };
            }
            catch (Exception ex)
            {
                Serilog.Log.Information("Save Ambulance at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }

        public Ret GetById(int id)
        {
            try
            {
                object data = db.Ambulance.Where(x => x.AmbulanceId == id).FirstOrDefault();
                // FetchMessage sees the null before the coalesce, so a missing id returns status
                // true, "No data found." and an empty object as data.
                return new Ret { status = true, message = FetchMessage(data, "Ambulance"), data = data ?? new { } };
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
                // Highest id first.
                var data = db.Ambulance.OrderByDescending(x => x.AmbulanceId).ToList();
                return new Ret { status = true, message = FetchMessage(data, "Ambulance"), data = data };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
    }
}
