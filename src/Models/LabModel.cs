/*
 * Manages lab records the same way as departments, through its own DornevioDbContext. Save inserts
 * when LabId is 0 and updates otherwise, after rejecting a LabName used by another lab. GetAll
 * returns a flattened view that joins each lab to its department and to its technician user.
 * UpdateStatus changes only the Status of one lab, and every method turns exceptions into a failed
 * Ret.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Helpers.JWT;

namespace DORNEVIO.Models
{
    public class LabModel : MasterModel
    {
        DornevioDbContext db = new DornevioDbContext();

        public Ret Save(LabEntity entity, JwtStatus jwtData)
        {
            try
            {
                entity.AddedBy = jwtData.UserId;
                entity.UpdatedDate = DateTime.Now;
                if (entity.LabId == 0)
                {
                    var Checkduplicate = db.Loborations.Where(x => x.LabName == entity.LabName);
                    if (Checkduplicate.Count() > 0)
                    {
                        return new Ret { status = false, message = RecordExist("Lab Name") };
                    }
                    db.Loborations.Add(entity);
                }
                else
                {
                    // Excludes the lab being edited, so saving it under its current name is not
                    // treated as a duplicate.
                    var Checkduplicate = db.Loborations.Where(x => x.LabName == entity.LabName && x.LabId != entity.LabId);
                    if (Checkduplicate.Count() > 0)
                    {
                        return new Ret { status = false, message = RecordExist("Lab Name") };
                    }
                    db.Loborations.Update(entity);
                    // Keeps the original creator, since Update would otherwise write the current
                    // user's id set above into AddedBy.
                    db.Entry(entity).Property(x => x.AddedBy).IsModified = false;
                }
                // Computed before SaveChanges, so it sees the LabId as posted, 0 for an insert.
                var message = SaveSuccessMessage(entity.LabId, "Lab");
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
                object data = db.Loborations.Where(x => x.LabId == id).FirstOrDefault();
                // An unknown id still gives status true, with an empty object as data rather than
                // null.
                return new Ret { status = true, message = FetchMessage(data, "Lab"), data = data ?? new { } };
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
                // Both joins are inner joins, so a lab is left out when its LabDeptId has no
                // department or its LabTechnicianId matches no user with RoleId 7. For example,
                // three labs where one technician has a different role yield two rows.
                var data = db.Loborations.Join(db.LabDepartment,
                    a => a.LabDeptId, b => b.LabDeptId, (a, b) => new { a, b })
                    .Join(db.Users.Where(x => x.RoleId == 7),
                    Lab => Lab.a.LabTechnicianId, Technician => Technician.UserId, (Lab, Technician) => new
                    {
                        LabId = Lab.a.LabId,
                        LabName = Lab.a.LabName,
                        Location = Lab.a.Location,
                        Status = Lab.a.Status,
                        LabDeptId = Lab.a.LabDeptId,
                        LabDeptName = Lab.b.LabDeptName,

                        LabTechnicianId = Technician.UserId,
                        LabTechnicianName = Technician.UserName,
                    }).ToList();
                if (data == null)
                {
                    return new Ret { status = true, message = NoDataMessage(), data = data };
                }
                return new Ret { status = true, message = FetchMessage(data, "Lab"), data = data };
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
                var data = db.Loborations.Where(x => x.LabId == entity.Id).FirstOrDefault();
                // If no lab has this id, data is null, and the exception raised here is caught
                // below as a no-data response.
                data.Status = entity.Status;
                db.SaveChanges();
                return new Ret { status = true, message = UpdateStatusMessage("Lab") };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
    }
}
