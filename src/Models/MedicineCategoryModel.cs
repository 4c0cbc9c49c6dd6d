/*
 * Stores and reads medicine categories through an Entity Framework context owned by each model
 * instance, and wraps every outcome in a Ret carrying a status flag and a message built by the
 * base class helpers. Save inserts or updates depending on the id. UpdateStatus changes only the
 * Status column. Every method catches exceptions and turns them into a failed Ret, so callers
 * check status instead of handling exceptions.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers.JWT;
using System;
using System.Linq;

namespace DORNEVIO.Models
{
    public class MedicineCategoryModel : Helpers.MasterModel
    {
        /// <summary>
        /// One context per model instance, so entities loaded or attached by one call stay tracked
        /// for later calls on the same instance.
        /// </summary>
        DornevioDbContext db = new DornevioDbContext();

        #region for Save
        public Ret Save(MedicineCategoryEntity entity, JwtStatus jwtData)
        {
            try
            {
                entity.AddedBy = jwtData.UserId;
                entity.UpdatedDate = DateTime.Now;
                // An id of 0 means a new row; any other value is treated as an existing row and
                // overwritten in full.
                if (entity.MedicineCategoryId == 0)
                {
                    var r = db.MedicineCategory.Add(entity);
                }
                else
                {
                    var r = db.MedicineCategory.Update(entity);
                    // Update marks every property modified, so AddedBy is excluded to keep the
                    // stored creator; the AddedBy set above only lands on insert.
                    r.Property(x => x.AddedBy).IsModified = false;
                }
                var message = SaveSuccessMessage(entity.MedicineCategoryId, "Medicine Category");
                db.SaveChanges();
                return new Ret { status = true, message = message, };
            }
            catch (Exception)
            {
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }
        #endregion

        #region for Getby id
        public Ret GetById(int id)
        {
            try
            {
                var data = db.MedicineCategory.Where(x => x.MedicineCategoryId == id).FirstOrDefault();
                var message = FetchMessage(data, "Medicine Category");
                // A missing row still returns status true, with an empty object rather than null
                // as data.
                return new Ret { status = true, message = message, data = data == null ? new { } : data };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
        #endregion


        #region Get all
        public Ret GetAll(int id)
        {
            try
            {
                var fetchdata = db.MedicineCategory.Select(a => new
                {
                    a.MedicineCategoryId,
                    a.CategoryName,
                    a.Status
                }).ToList();
                // An empty table returns success with the no-data message and an empty object, not
                // an empty list.
                if (fetchdata.Count == 0)
                    return new Ret { status = true, message = NoDataMessage(), data = new { } };

                var message = FetchMessage(fetchdata, "Medicine Category");
                return new Ret { status = true, message = message, data = fetchdata };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }

        }
        #endregion

        #region for Update 
        public Ret UpdateStatus(StatusUpdate entity)
        {
            try
            {
                var fetchdata = db.MedicineCategory.Where(x => x.MedicineCategoryId == entity.Id).FirstOrDefault();
                // If no row matches, fetchdata is null and this line throws; the catch reports it
                // as a failed Ret with the no-data message.
                fetchdata.Status = entity.Status;
                db.SaveChanges();
                return new Ret { status = true, message = UpdateStatusMessage("Medicine Category") };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
        #endregion
    }
}
