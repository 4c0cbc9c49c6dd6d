/*
 * Stores, reads and changes lab test records through one Entity Framework context held per model
 * instance, and wraps every outcome in a Ret whose status, message and data the caller reads. Save
 * inserts or updates depending on whether the key is 0. The list queries either join each test to
 * its laboratory or run stored procedures keyed by a package id, and UpdateStatus edits one
 * tracked row. Each public method catches its own exceptions and turns them into a Ret with status
 * false, so callers never receive the exception itself.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers.JWT;
using DORNEVIO.Helpers;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORNEVIO.Models
{
    public class LabTestModel : MasterModel
    {

        /// <summary>
        /// Created with the model and reused by all its methods, so entities loaded or attached in
        /// one call stay tracked for later calls on the same instance.
        /// </summary>
        DornevioDbContext db = new();
        public Ret Save(LabTestEntity entity, JwtStatus jwtData)
        {

            try
            {
                entity.AddedBy = jwtData.UserId;
                entity.UpdatedDate = System.DateTime.Now;
                // A key of 0 means a new row; any other value is treated as an existing row whose
                // columns are overwritten from this entity.
                if (entity.LabTestId == 0)
                {
                    db.LabTest.Add(entity);
                }
                else
                {
                    db.LabTest.Update(entity);
                    // Update marks every property as modified, so this removes AddedBy from the
                    // UPDATE; the stored creator is kept, and the user id set above is only
                    // written on insert.
                    db.Entry(entity).Property(x => x.AddedBy).IsModified = false;
                }
                // The id is read before SaveChanges can fill in a generated key, so the helper
                // gets 0 for an insert and the existing key for an update.
                var msgs = SaveSuccessMessage(entity.LabTestId, "Lab Test");
                db.SaveChanges();

                return new Ret { status = true, message = msgs };
            }
            catch (Exception e)
            {
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }

        public Ret GetById(int id)
        {
            object fetchedData;
            try
            {
                fetchedData = db.LabTest.Where(x => x.LabTestId == id).FirstOrDefault();

                // A missing test still returns status true, with an empty object as data instead
                // of null.
                return new Ret { status = true, message = FetchMessage(fetchedData, "Lab Test"), data = fetchedData != null ? fetchedData : new { } };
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
                object fetchedData=null;
                 // GroupJoin followed by DefaultIfEmpty makes this a left join, so tests with no
                 // matching laboratory are still listed.
                 fetchedData = (from a in db.LabTest
                join lg in db.Loborations on a.LabId equals lg.LabId into a_lg
                from lg in a_lg.DefaultIfEmpty()

                select new
                {
                    LabTestId = a.LabTestId,
                    LabTestName = a.LabTestName,
                    Cost = a.Cost,
                    SampleRequired = a.SampleRequired,
                    MinValueRange = a.MinValueRange,
                    MaxValueRange = a.MaxValueRange,
                    Comments = a.Comments,
                    Status = a.Status,
                    LabId = lg.LabId != null ? lg.LabId : 0,
                    LabName = lg.LabName != null ? lg.LabName : "",
                    LabDeptId = lg.LabDeptId != null ? lg.LabDeptId : 0,
                }).ToList();
                if (fetchedData == null)
                {
                    return new Ret { status = true, message = NoDataMessage(), data = fetchedData };
                }

                return new Ret { status = true, message = FetchMessage(fetchedData, "Lab Test"), data = fetchedData };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

        public Ret GetAllFilteredLabTests(int id)
        {
            // The id reaches the stored procedure as a SQL parameter rather than being pasted into
            // the command text.
            SqlParameter PackageId = new SqlParameter("@LabPackageId", id);

            try
            {
                List<LabTestDropDown> LabTestList = db.hth_GetFilteredLabTests.FromSqlRaw("exec hth_GetFilteredLabTests @LabPackageId", PackageId).ToList();
                // An empty result is still status true, but data becomes an empty object rather
                // than an empty list.
                if (LabTestList.Count == 0)
                    return new Ret { status = true, message = NoDataMessage(), data = new { } };
                return new Ret { status = true, message = FetchMessage(LabTestList, "Lab Test"), data = LabTestList };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

        public Ret GetLabTestsByPackageId(int id)
        {
            SqlParameter PackageId = new SqlParameter("@LabPackageId", id);

            try
            {
                List<LabTestDropDown> LabTestList = db.hth_GetLabTestsByPackageId.FromSqlRaw("exec hth_GetLabTestsByPackageId @LabPackageId", PackageId).ToList();
                if (LabTestList.Count == 0)
                    return new Ret { status = true, message = NoDataMessage(), data = new { } };
                return new Ret { status = true, message = FetchMessage(LabTestList, "Lab Test"), data = LabTestList };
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
                // If no test has this id, the assignment below throws on null, and the catch
                // returns status false with the no-data message.
                var labtest = db.LabTest.Where(x => x.LabTestId == entity.Id).FirstOrDefault();
                labtest.Status = entity.Status;

                db.SaveChanges();
                return new Ret { status = true, message = UpdateStatusMessage("Lab Test") };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

    
    }
}
