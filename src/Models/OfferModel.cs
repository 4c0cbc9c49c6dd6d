/*
 * Stores offers and attaches an uploaded image to an offer. Save, GetById and GetAll follow the
 * insert-or-update and read pattern of the other models, but Save sets no UpdatedDate.
 * AddOfferImage writes the file under Uploads/Offer relative to the process working directory,
 * then records the stored file name on the matching offer row. An upload failure returns before
 * the database is read, and other errors there are logged through Serilog before a failed Ret is
 * returned.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Helpers.JWT;
using Serilog;
using System;
using System.IO;
using System.Linq;

namespace DORNEVIO.Models
{
    public class OfferModel : Helpers.MasterModel
    {
        DornevioDbContext db = new DornevioDbContext();

        #region Save Offer 
        public Ret Save(OfferEntity entity, JwtStatus jwtData)
        {
            try
            {
                entity.AddedBy = jwtData.UserId;
                if (entity.OfferId == 0 )
                {

                    var r = db.Offer.Add(entity);
                }
                else
                {
                    var r = db.Offer.Update(entity);
                    // Keeps the stored AddedBy when an existing offer is updated in full.
                    r.Property(x => x.AddedBy).IsModified = false;
                }
                var message = SaveSuccessMessage(entity.OfferId, "Offer");
                db.SaveChanges();
                return new Ret { status = true, message = message, };
            }
            catch (Exception)
            {
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }
        #endregion 
     
        #region Get By Id
        public Ret GetById(int id)
        {
            try
            {
                var data = db.Offer.Where(x => x.OfferId == id).FirstOrDefault();
                var message = FetchMessage(data, "Offer");
                return new Ret { status = true, message = message, data = data == null ? new { } : data };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
        #endregion


        #region Get All
        public Ret GetAll()
        {
            try
            {
                var fetchdata = db.Offer.ToList();
                // Unlike the category listing, an empty table returns the empty list itself as
                // data.
                if (fetchdata.Count == 0)
                    return new Ret { status = true, message = NoDataMessage(), data = fetchdata };

                var message = FetchMessage(fetchdata, "Offer");
                return new Ret { status = true, message = message, data = fetchdata };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
        #endregion
        #region File Upload
        public Ret AddOfferImage(ProfilePhoto profilephoto)
        {
            try
            {

                CommonLogic cm = new CommonLogic();
                string exactpath = "";
                string extention = "";
                // With no image, exactpath and extention stay empty and the offer keeps its
                // current Image value below.
                if (profilephoto.Image != null)
                {
                    extention = Path.GetExtension(profilephoto.Image.FileName.ToString());

                    // GetFullPath resolves against the current working directory, and the folder
                    // is created on first use.
                    string filePath = Path.GetFullPath(@"Uploads/Offer/");
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }

                    // Example: file banner.png for offer 7 gives banner_Offer7, and with the
                    // extension appended, banner_Offer7.png.
                    exactpath = Path.GetFileNameWithoutExtension(profilephoto.Image.FileName.ToString()) + "_Offer" + profilephoto.Id.ToString();
                    string imgepath = Path.GetFullPath(@"Uploads/Offer/" + exactpath + extention);
                    imgepath = imgepath.Replace("~\\", "");
                    bool result = cm.upload(profilephoto.Image, imgepath, false);
                    // A false result from the upload ends here with a failure, before the offer
                    // row is read.
                    if (!result) return new Ret { status = false, message = FailedSaveMessage() };
                }
                // A missing offer makes data null, so the next line throws and the catch logs and
                // returns failure.
                var data = db.Offer.Where(x => x.OfferId == profilephoto.Id).FirstOrDefault();
                // Only the file name with extension is stored, not the full path, e.g.
                // banner_Offer7.png.
                data.Image = profilephoto.Image != null ? exactpath + extention.ToString() : data.Image;


                db.SaveChanges();
                return new Ret { status = true, message = SaveSuccessMessage(1, "Service Image"), data = data.Image };

            }
            catch (Exception ex)
            {
                // Logs at Information level with the time and exception message only.
                Log.Information(" Error " + DateTime.Now.ToString() + " message " + ex.Message);
                return new Ret { status = false, message = FailedSaveMessage() };
            }
        }
        #endregion
    }
}
