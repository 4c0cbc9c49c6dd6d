/*
 * Stores services and packages through an Entity Framework context, hands each new or edited
 * service to a ZohoServices instance, and reads services back joined with their portfolio names.
 * Save inserts or updates a ServiceEntity depending on whether ServiceId is zero, and when
 * IsPackage is 1 it replaces the package's child rows through InsertPackageServices. GetById and
 * GetAll nest those child rows, each joined to Service to carry the child's portfolio.
 * AddServiceImage writes an uploaded file under Uploads/Service and records its file name on the
 * service. Every public method catches exceptions and reports the outcome in a Ret instead of
 * throwing.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Helpers.JWT;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DORNEVIO.Models
{
    public class ServiceModel : MasterModel
    {
        /// <summary>
        /// One context per model instance is shared by all methods, so a later SaveChanges on the
        /// same instance also commits changes tracked by an earlier call.
        /// </summary>
        private DornevioDbContext db = new DornevioDbContext();
        private ZohoServices services = new ZohoServices();

        public Ret Save(PackageServiceEntity entityForm , JwtStatus jwData)
        {
            string message;
            try
            {

                // A ServiceId of 0 means a new record; any other value is looked up as an existing
                // id.
                if (entityForm.ServiceId == 0)
                {
                    ServiceEntity entity = new ServiceEntity();
                    entity.ServiceId = entityForm.ServiceId;
                    entity.ServiceName = entityForm.ServiceName;
                    entity.Description = entityForm.Description;
                    entity.Charge = entityForm.Charge;
                    entity.AddedBy = jwData.UserId;
                    entity.CreatedDate = DateTime.Now;
                    entity.VAT = entityForm.VAT;
                    entity.Total = entityForm.Total;
                    entity.ServiceTime = entityForm.ServiceTime;
                    entity.PortfolioId = entityForm.PortfolioId;
                    entity.ArabicServiceName = entityForm.ArabicServiceName;
                    entity.OrderBy = entityForm.OrderBy;
                    entity.IsPackage = entityForm.IsPackage;
                    db.Service.Add(entity);
                    // Saving here, before the ZohoServices call and the package rows, puts the
                    // database-assigned key on entity, so child rows get the new ServiceId rather
                    // than 0.
                    db.SaveChanges();
                    services.SaveServices(entity);
                    if (entityForm.IsPackage == 1)
                    {
                        InsertPackageServices(entityForm.PackageServices, entity.ServiceId);
                        db.SaveChanges();
                    }
                    // entityForm.ServiceId is still 0 on this path, so the message is built from
                    // 0, not from the newly assigned key.
                    message = SaveSuccessMessage(entityForm.ServiceId, entityForm.IsPackage == 0 ? "Service" : "Package");
                }
                else
                {
                    // If no row matches, entity is null and the next assignment throws, which the
                    // catch turns into a failed Ret.
                    ServiceEntity entity = db.Service.Where(x => x.ServiceId == entityForm.ServiceId).FirstOrDefault();
                    entity.ServiceName = entityForm.ServiceName;
                    entity.Description = entityForm.Description;
                    entity.ServiceTime = entityForm.ServiceTime;
                    entity.ArabicServiceName = entityForm.ArabicServiceName;
                    entity.Charge = entityForm.Charge;
                    entity.VAT = entityForm.VAT;
                    entity.Total = entityForm.Total;
                    entity.PortfolioId = entityForm.PortfolioId;
                    entity.OrderBy = entityForm.OrderBy;
                    entity.UpdatedDate = DateTime.Now;
                    entity.IsPackage = entityForm.IsPackage;
                    // Setting IsPackage to 0 on an edit leaves any existing PackageServices rows
                    // in place, because only a value of 1 reaches InsertPackageServices.
                    if (entityForm.IsPackage == 1)
                    {
                        InsertPackageServices(entityForm.PackageServices, entity.ServiceId);
                        db.SaveChanges();
                    }
                    // UpdateService receives the edited entity before the final SaveChanges below
                    // writes those scalar edits to the database.
                    services.UpdateService(entity);
                    message = SaveSuccessMessage(entityForm.ServiceId, entityForm.IsPackage == 0 ? "Service" : "Package");
                }

                // Commits the update path's field changes; on the insert path the earlier saves
                // have already written the rows.
                db.SaveChanges();
                return new Ret { status = true, message = message };
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the caller gets the generic failure
                // message.
                Log.Information("Save Service at " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }
        /// <summary>
        /// Replaces rather than merges: every row for packageId is deleted, then one row is added
        /// per incoming item. For example, package 7 holding services 3 and 4 and receiving [4, 5]
        /// ends with rows for 4 and 5. The delete is saved before the loop, so a null list throws
        /// after the old rows are already gone.
        /// </summary>
        private void InsertPackageServices(List<PackageServices> packageService, int packageId)
        {
            var check = db.PackageServices.Where(x => x.PackageId == packageId).ToList();
            if (check.Count > 0)
            {
                db.PackageServices.RemoveRange(check);
                db.SaveChanges();
            }
            List<PackageServices> package = new List<PackageServices>();

            foreach (var item in packageService)
            {
                package.Add(new PackageServices
                {
                    ServiceId = item.ServiceId,
                    VisitDay = item.VisitDay,
                    TeleConsultation	= item.TeleConsultation	,
                    PackageId = packageId,
                });
            }
            db.PackageServices.AddRange(package);
            db.SaveChanges();
        }
        public Ret GetById(int id)
        {
            try
            {


                // The inner join with Service drops child rows whose ServiceId has no Service row
                // and adds each child's PortfolioId. The list is materialized first, then embedded
                // in every projected row.
                var packageServices = db.PackageServices
                .Join(
                db.Service,
                aa => aa.ServiceId,
                bb => bb.ServiceId,
                (aa, bb) => new
                {
                    aa.PackageId,
                    aa.id,
                    aa.ServiceId,
                    aa.TeleConsultation,
                    aa.VisitDay,
                    bb.PortfolioId
                }).Where(x => x.PackageId == id).ToList();
                // Because this is an inner join, a service whose PortfolioId matches no portfolio
                // yields null here even though the service exists. FetchMessage then receives null
                // while status stays true.
                var data = db.Service
                .Join(
                    db.Portfolio,
                    a => a.PortfolioId,
                    b => b.PortfolioId,
                    (a, b) => new
                    {
                        a.PortfolioId,
                        a.ServiceId,
                        a.ServiceName,
                        a.ServiceTime,
                        a.Description,
                        a.VAT,
                        a.Charge,
                        a.Total,
                        a.AddedBy,
                        b.PortfolioName,
                        a.ArabicServiceName,
                        a.Image,
                        b.ArabicPortfolioName,
                        a.OrderBy,
                        a.IsPackage,
                        PackageServices = packageServices
                    })
                .Where(x => x.ServiceId == id)
                .FirstOrDefault();

                return new Ret { status = true, message = FetchMessage(data, "Service"), data = data };

            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
        public Ret GetByPortfolioId(int id)
        {
            try
            {
                // Returns plain Service entities without portfolio names or package rows; a
                // portfolio with no services gives an empty list.
                object data = db.Service.Where(x => x.PortfolioId == id).ToList();
                return new Ret { status = true, message = FetchMessage(data, "Service"), data = data ?? new { } };

            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
        public Ret GetAll(JwtStatus jwData)
        {
            try
            {
                // Each service carries its package children through a correlated subquery on
                // PackageId equal to the service's ServiceId, so non-package services get an empty
                // list. Sorting puts rows with a null OrderBy last: values 2, null, 1 come out as
                // 1, 2, null.
                var data = db.Service
                .Join(
                    db.Portfolio,
                    a => a.PortfolioId,
                    b => b.PortfolioId,
                    (a, b) => new
                    {
                        a.PortfolioId,
                        a.ServiceId,
                        a.ServiceName,
                        a.ServiceTime,
                        a.Description,
                        a.VAT,
                        a.Charge,
                        a.Total,
                        a.AddedBy,
                        b.PortfolioName,
                        a.ArabicServiceName,
                        a.Image,
                        b.ArabicPortfolioName,
                        a.OrderBy,
                        a.IsPackage,
                        PackageServices = db.PackageServices
                        .Join(
                        db.Service,
                        aa => aa.ServiceId,
                        bb => bb.ServiceId,
                        (aa, bb) => new
                        {
                            aa.PackageId,
                            aa.id,
                            aa.ServiceId,
                            aa.TeleConsultation,
                            aa.VisitDay,
                            bb.PortfolioId,
                            bb.ServiceName
                        }).Where(x => x.PackageId == a.ServiceId).ToList()
                    }
                ).OrderBy(s => s.OrderBy == null ? 1 : 0)
                .ThenBy(s => s.OrderBy)
                .ToList();

                return new Ret { status = true, message = FetchMessage(data, "Service"), data = data };

            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
        public Ret AddServiceImage(ProfilePhoto profilephoto)
        {
            try
            {
                var common = new CommonLogic();
                string fileName = "";
                string ext = "";
                // With no image, no file is written and the service's stored Image is kept and
                // returned.
                if (profilephoto.Image != null)
                {

                    ext = Path.GetExtension(profilephoto.Image.FileName.ToString());
                    if (!Directory.Exists(Path.GetFullPath("Uploads/Service/")))
                    {
                        Directory.CreateDirectory(Path.GetFullPath("Uploads/Service/"));
                    }
                    // The original base name is suffixed with the service id, so "photo.png" for
                    // Id 12 becomes "photo_service12.png". Uploading the same name for the same
                    // service again targets the same path.
                    fileName = Path.GetFileNameWithoutExtension(profilephoto.Image.FileName) + "_service" + profilephoto.Id.ToString();
                    // GetFullPath resolves the relative folder against the process's current
                    // directory.
                    var fullPath = Path.GetFullPath("Uploads/Service/" + fileName + ext).Replace("~\\", "");
                    var uploaded = common.upload(profilephoto.Image, fullPath, false);
                    if (!uploaded) return new Ret { status = false, message = FailedSaveMessage() };
                }

                // The lookup runs after the file is written, so a missing service throws into the
                // catch while the uploaded file stays on disk.
                var service = db.Service.Where(x => x.ServiceId == profilephoto.Id).FirstOrDefault();
                service.Image = profilephoto.Image != null ? fileName + ext.ToString() : service.Image;
                db.SaveChanges();
                // data holds only the stored file name, not the full path.
                return new Ret { status = true, message = SaveSuccessMessage(1, "Service Image"), data = service.Image };

            }
            catch (Exception e)
            {
                Serilog.Log.Information(" Error " + DateTime.Now.ToString() + " message " + e.Message);
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }
    }
}
