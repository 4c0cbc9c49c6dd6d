/*
 * Creates, updates, reads and changes the status of lab department records through a
 * DornevioDbContext owned by each model instance. Every outcome is wrapped in a Ret with a status
 * flag and a message from MasterModel helpers. Save inserts when LabDeptId is 0 and updates
 * otherwise, after refusing a name already held by another department. Each method catches any
 * exception and returns a failed Ret instead of throwing.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Helpers.JWT;

namespace DORNEVIO.Models
{
    public class LabDepartmentModel : MasterModel
    {
        /// <summary>
        /// Created with the model and shared by all its methods, so entities loaded here stay
        /// tracked and a later SaveChanges writes whatever the context has changed.
        /// </summary>
        DornevioDbContext db = new DornevioDbContext();

        public Ret Save(LabDepartmentEntity entity, JwtStatus jwtData)
        {
            try
            {
                // AddedBy and UpdatedDate are stamped on both paths, but on update the AddedBy
                // value is kept out of the write further down.
                entity.AddedBy = jwtData.UserId;
                entity.UpdatedDate = DateTime.Now;
                if (entity.LabDeptId == 0)
                {
                    var Checkduplicate = db.LabDepartment.Where(x => x.LabDeptName == entity.LabDeptName);
                    if (Checkduplicate.Count() > 0)
                    {
                        return new Ret { status = false, message = RecordExist("Lab Department") };
                    }
                    db.LabDepartment.Add(entity);
                }
                else
                {
                    // The record's own row is excluded, so keeping the same name passes while
                    // taking another department's name fails.
                    var Checkduplicate = db.LabDepartment.Where(x => x.LabDeptName == entity.LabDeptName && x.LabDeptId != entity.LabDeptId);
                    if (Checkduplicate.Count() > 0)
                    {
                        return new Ret { status = false, message = RecordExist("Lab Department") };
                    }
                    db.LabDepartment.Update(entity);
                    // Update marks every property as modified; clearing this flag leaves the
                    // stored creator unchanged.
                    db.Entry(entity).Property(x => x.AddedBy).IsModified = false;
                }
                // Built before SaveChanges, so it receives the id as posted, which is 0 for a new
                // record.
                var message = SaveSuccessMessage(entity.LabDeptId, "Lab Department");
                db.SaveChanges();
                return new Ret { status = true, message = message };
            }
            catch (Exception)
            {
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }
        public Ret GetById(int id)
        {
            try
            {
                object data = db.LabDepartment.Where(x => x.LabDeptId == id).FirstOrDefault();
                // A missing id still reports success, with an empty object in place of null as
                // data.
                return new Ret { status = true, message = FetchMessage(data, "Lab Department"), data = data ?? new { } };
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
                var list = db.LabDepartment.ToList();
                if (list.Count == 0)
                    return new Ret { status = true, message = NoDataMessage(), data = list };

                return new Ret { status = true, message = FetchMessage(list, "Lab Department"), data = list };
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
                var data = db.LabDepartment.Where(x => x.LabDeptId == entity.Id).FirstOrDefault();
                // An unknown id leaves data null, and the resulting exception is caught below as a
                // no-data response.
                data.Status = entity.Status;
                db.SaveChanges();
                return new Ret { status = true, message = UpdateStatusMessage("Lab Department") };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

    }
}
