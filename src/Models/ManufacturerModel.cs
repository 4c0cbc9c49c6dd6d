/*
 * Stores, reads and changes manufacturer records through one Entity Framework context held for the
 * life of the model, filling each returned Ret with the message helpers it inherits. Save inserts
 * when ManufacturerId is 0 and otherwise updates the existing row. GetAll projects every
 * manufacturer onto a reduced set of columns, and UpdateStatus loads one row and saves its new
 * status. Every method catches exceptions and reports them as a Ret with status false.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Helpers.JWT;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORNEVIO.Models
{
    public class ManufacturerModel : MasterModel
    {
        DornevioDbContext db = new DornevioDbContext();

        public Ret Save(ManufacturerEntity entity, JwtStatus jwtData)
        {

            try
            {
                entity.AddedBy = jwtData.UserId;
                entity.UpdatedDate = System.DateTime.Now;

                if (entity.ManufacturerId == 0)
                {
                    db.Manufacturer.Add(entity);
                }
                else
                {
                    db.Manufacturer.Update(entity);
                    // Keeps the stored AddedBy on update, since Update would otherwise overwrite
                    // it with the current user's id set above.
                    db.Entry(entity).Property(x => x.AddedBy).IsModified = false;
                }
                // Called before SaveChanges, so the helper receives 0 for a new manufacturer and
                // the existing key for an edit.
                var msgs = SaveSuccessMessage(entity.ManufacturerId, "Manufacturer");
                db.SaveChanges();

                return new Ret { status = true, message = msgs };
            }
            catch(Exception ex)
            {
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }

        public Ret GetById(int id)
        {
            object fetchedData;
            try
            {
                fetchedData = db.Manufacturer.Where(x => x.ManufacturerId == id).FirstOrDefault();

                // A missing manufacturer still returns status true, with an empty object as data
                // instead of null.
                return new Ret { status = true, message = FetchMessage(fetchedData, "Manufacturer"), data = fetchedData != null ? fetchedData : new { } };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }


        public Ret GetAll(int id)
        {

            try
            {
                List<object> fetchedData;
               
                // The projection leaves out AddedBy and UpdatedDate, and ToList<object> gives a
                // typed list whose Count is checked below.
                fetchedData = (from a in db.Manufacturer
                                   select new
                                   {
                                       ManufacturerId = a.ManufacturerId,
                                       ManufacturerName = a.ManufacturerName,
                                       Address = a.Address,
                                       Mobile = a.Mobile,
                                       Details = a.Details,
                                       Status = a.Status
                                   }).ToList<object>();
                // With no manufacturers, status stays true and data is an empty object rather than
                // an empty list.
                if (fetchedData.Count == 0)
                    return new Ret { status = true, message = NoDataMessage(), data = new { } };

                return new Ret { status = true, message = FetchMessage(fetchedData, "Manufacturer"), data = fetchedData };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

        public Ret UpdateStatus(StatusUpdate entity)
        {
            try
            {
                // A missing id leaves obj null, so setting Status throws, and the catch answers
                // with status false and the no-data message.
                var obj = db.Manufacturer.Where(x => x.ManufacturerId == entity.Id).FirstOrDefault();
                obj.Status = entity.Status;

                db.SaveChanges();
                return new Ret { status = true, message = UpdateStatusMessage("Manufacturer") };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

    }
}
