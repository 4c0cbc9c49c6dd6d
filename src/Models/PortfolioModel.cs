/*
 * Stores and reads portfolio records through a database context held in a private field, wrapping
 * each outcome in a Ret with a status flag and a message from shared message helpers. Save inserts
 * when the id is zero and otherwise copies selected fields onto the stored row, GetById and GetAll
 * read rows, and AddPortfolioImage writes an uploaded file to an upload folder before recording
 * its name on the portfolio. Exceptions are caught and returned as a false status rather than
 * thrown.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DORNEVIO.Models
{
    public class PortfolioModel : MasterModel
    {
        public Ret Save(PortfolioEntity entity, JWT.JwtStatus jwData)
        {
            string message;

            try
            {
                if (entity.PortfolioId == 0)
                {
                    entity.AddedBy = jwData.UserId;
                    db.Portfolio.Add(entity);
                    message = SaveSuccessMessage(entity.PortfolioId, "Portfolio");
                }
                else
                {
                    // If no row has this id, the property writes below throw and the catch returns
                    // a failed Ret.
                    PortfolioEntity existing = db.Portfolio.Where(x => x.PortfolioId == entity.PortfolioId).FirstOrDefault();
                    existing.PortfolioName = entity.PortfolioName;
                    existing.Description = entity.Description;
                    existing.ArabicPortfolioName = entity.ArabicPortfolioName;
                    existing.OrderBy = entity.OrderBy;
                    // Only these fields are overwritten, so AddedBy and Image on the stored row
                    // keep their values.
                    existing.UpdatedDate = DateTime.Now;
                    message = SaveSuccessMessage(entity.PortfolioId, "Portfolio");
                }

                // One SaveChanges commits either the insert or the update.
                db.SaveChanges();
                return new Ret { status = true, message = message };
            }
            catch (Exception ex)
            {
                Serilog.Log.Information("Save Facility at " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }

        public Ret GetById(int id)
        {
            dynamic result;
            try
            {
                result = db.Portfolio.Where(x => x.PortfolioId == id).FirstOrDefault();
                // When nothing matches, the status is still true and data is an empty object
                // rather than null.
                return new Ret { status = true, message = FetchMessage(result, "Portfolio"), data = result ?? new { } };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

        public Ret GetAll()
        {
            List<PortfolioEntity> result;
            try
            {
                // Rows with no OrderBy get key 1 and sort after numbered rows, so OrderBy values
                // 3, null, 1 come out as 1, 3, null.
                result = db.Portfolio.OrderBy(s => s.OrderBy == null ? 1 : 0).ThenBy(s => s.OrderBy).ToList();

                return (result == null) ? new Ret { status = true, message = NoDataMessage(), data = result }
                                       : new Ret { status = true, message = FetchMessage(result, "Portfolio"), data = result };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

        private DornevioDbContext db = new DornevioDbContext();
        public Ret AddPortfolioImage(ProfilePhoto profilephoto)
        {
            try
            {
                var common = new CommonLogic();
                string fileName = "";
                string extn = "";
                if (profilephoto.Image != null)
                {
                    extn = Path.GetExtension(profilephoto.Image.FileName.ToString());
                    if (!Directory.Exists(Path.GetFullPath("Uploads/Portfolio/")))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(Path.GetFullPath("Uploads/Portfolio/"));
                    }
                    // For example, "logo.png" with Id 7 is saved as "logo_portfolio7.png".
                    fileName = Path.GetFileNameWithoutExtension(profilephoto.Image.FileName.ToString()) + "_portfolio" + profilephoto.Id.ToString();
                    string path = Path.GetFullPath("Uploads/Portfolio/" + fileName + extn).Replace(@"~\", "");
                    var status = common.upload(profilephoto.Image, path, false);
                    // A failed upload returns before the database is touched.
                    if (!status) return new Ret { status = false, message = FailedSaveMessage() };

                }

               
                var existing = db.Portfolio.Where(x => x.PortfolioId == profilephoto.Id).FirstOrDefault();
                // Without a new image the stored name is kept, and a missing row throws here and
                // ends in the catch.
                existing.Image = profilephoto.Image != null ? fileName + extn.ToString() : existing.Image;
                db.SaveChanges();

                return new Ret { status = true, message = SaveSuccessMessage(1, "Portfolio Image"), data = existing.Image };
            }
            catch (Exception ex)
            {
                Serilog.Log.Information(" Error " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }

    }
}
