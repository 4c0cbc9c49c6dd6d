/*
 * Handles medicine records with the same Ret pattern as the other models. Save inserts or updates
 * through the tracked context, and GetById and UpdateStatus work on single rows. The three listing
 * methods run stored procedures through FromSqlRaw and materialize the rows with ToList. Any
 * failure is caught and returned as a Ret with status false instead of an exception.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers.JWT;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace DORNEVIO.Models
{
    public class MedicineModel : Helpers.MasterModel
    {
        /// <summary>
        /// Each model instance keeps its own context; entities stay tracked across calls on that
        /// instance.
        /// </summary>
        DornevioDbContext db = new DornevioDbContext();

        #region for Save
        public Ret Save(MedicineEntity entity, JwtStatus jwtData)
        {
            try
            {
                entity.AddedBy = jwtData.UserId;
                entity.UpdatedDate = DateTime.Now;
                // Id 0 inserts; any other id updates the row with that key.
                if (entity.MedicineId == 0)
                {
                    var r = db.Medicine.Add(entity);
                }
                else
                {
                    var r = db.Medicine.Update(entity);
                    // Update would overwrite every column, so AddedBy is kept out of the update to
                    // preserve the original creator.
                    r.Property(x => x.AddedBy).IsModified = false;
                }
                var message = SaveSuccessMessage(entity.MedicineId, "Medicine");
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
                var data = db.Medicine.Where(x => x.MedicineId == id).FirstOrDefault();
                var message = FetchMessage(data, "Medicine");
                // Null results become an empty object, and status stays true.
                return new Ret { status = true, message = message, data = data == null ? new { } : data };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
        #endregion


        #region Get all
        public Ret GetAll()
        {
            try
            {
                // Runs the procedure without parameters, and ToList executes it at once so errors
                // land in this catch; an empty result still returns status true, unlike the
                // category listing's separate empty check.
                var fetchdata = db.hth_GetAllMedicine.FromSqlRaw("exec hth_GetAllMedicine").ToList();
                var message = FetchMessage(fetchdata, "Medicine");
                return new Ret { status = true, message = message, data = fetchdata };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }

        }
        #endregion

        #region for Update Status
        public Ret UpdateStatus(StatusUpdate entity)
        {
            try
            {
                var fetchdata = db.Medicine.Where(x => x.MedicineId == entity.Id).FirstOrDefault();
                // A missing id leaves fetchdata null, so this throws and the catch returns the
                // no-data failure.
                fetchdata.Status = entity.Status;
                db.SaveChanges();
                return new Ret { status = true, message = UpdateStatusMessage("Medicine") };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
        #endregion

        public Ret GetMedicineStock()
        {
            try
            {
                // Stock rows come from their own procedure and are returned as the procedure
                // shapes them, with no filtering here.
                var fetchdata = db.hth_GetMedicineStockDetails.FromSqlRaw("exec hth_GetMedicineStockDetails").ToList();
                var message = FetchMessage(fetchdata, "Medicine Stock");
                return new Ret { status = true, message = message, data = fetchdata };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }

        }

        public Ret GetAllAvailableMedicine()
        {
            try
            {
                // Same pattern as GetAll, but reads the separate available-medicine procedure.
                var fetchdata = db.hth_GetAllAvailableMedicine.FromSqlRaw("exec hth_GetAllAvailableMedicine").ToList();
                var message = FetchMessage(fetchdata, "Medicine");
                return new Ret { status = true, message = message, data = fetchdata };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }

        }
    }
}
