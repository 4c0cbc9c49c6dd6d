/*
 * Exposes offer endpoints under api/Offer for saving, fetching one by id, listing all and
 * uploading an offer image, each handed to an offer model. Save and GetById first run a token
 * check and an access check through the master model. They reach the offer model only when the
 * token is not expired and access succeeds. Every action answers with HTTP 200 and an anonymous
 * status/message/data object, and on exceptions status becomes the string "Error".
 */
#nullable disable
using System;
using Microsoft.AspNetCore.Mvc;
using DORNEVIO.Models;
using DORNEVIO.Entities;
using Microsoft.AspNetCore.Http;
using DORNEVIO.Helpers;

namespace DORNEVIO.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class OfferController : ControllerBase
    {
        /// <summary>
        /// ASP.NET Core builds a new controller for each request, so these models are created fresh
        /// for each call.
        /// </summary>
        private OfferModel model = new OfferModel();
        private MasterModel masterModel = new MasterModel();

        [HttpPost]
        [Route("Save")]
        public IActionResult Save(OfferEntity entity)
        {
            try
            {
                string token = Request.Headers["Authorization"];

                Ret tokenStatus = masterModel.CheckToken(token);
                Ret accessStatus = masterModel.CheckAceess(true);
                // An expired token wins first, then a failed access check; only otherwise does
                // Save run, with the token check's data as its second argument. Both checks run
                // before this choice.
                Ret result = tokenStatus.IstokenExpired == true ? tokenStatus : accessStatus.status ? model.Save(entity, tokenStatus.data) : accessStatus;

                // TokenExpired is reported as false when the token check left it unset.
                return Ok(new { status = result.status, TokenExpired = tokenStatus.IstokenExpired ?? false, message = result.message, data = result.data });

            }
            catch (Exception ex)
            {
                // The inner exception's message is used when present, so a wrapped error shows its
                // underlying cause.
                return Ok(new { status = "Error", message = $"Failed to load data. Error: {(ex.InnerException ?? ex).Message}" });
            }
        }

        [HttpPost]
        [Route("GetById")]
        public IActionResult GetById(OnlyId obj)
        {
            try
            {
                string token = Request.Headers["Authorization"];

                Ret tokenStatus = masterModel.CheckToken(token);
                Ret accessStatus = masterModel.CheckAceess(true);
                Ret result = tokenStatus.IstokenExpired == true ? tokenStatus : accessStatus.status ? model.GetById(obj.Id) : accessStatus;
                return Ok(new { status = result.status, TokenExpired = tokenStatus.IstokenExpired ?? false, message = result.message, data = result.data });

            }
            catch (Exception ex)
            {
                return Ok(new { status = "Error", message = $"Failed to load data. Error: {(ex.InnerException ?? ex).Message}" });
            }
        }

        [HttpPost]
        [Route("GetAll")]
        public IActionResult GetAll()
        {
            try
            {
                // Unlike Save and GetById, no token or access check runs here.
                Ret result = model.GetAll();
                return Ok(new { status = result.status, message = result.message, data = result.data });
            }
            catch (Exception ex)
            {
                return Ok(new { status = "Error", message = $"Failed to load data. Error: {(ex.InnerException ?? ex).Message}" });
            }
        }

        [HttpPost]
        [Route("AddOfferImage")]

        public IActionResult AddOfferImage([FromForm] ProfilePhoto entity)
        {
            try
            {
                // The upload is bound from multipart form fields and passed straight to the model,
                // with no token or access check.
                var data = model.AddOfferImage(entity);
                if (data.status)
                {
                    return Ok(new { status = data.status, message = data.message, data = data.data });
                }
                else
                {
                    return Ok(new { status = data.status, message = data.message, data = data.data });
                }
            }
            catch (Exception ex)
            {

                Serilog.Log.Information("GetTermsConditions Config at " + DateTime.Now + " message " + ex.Message);
                // Unlike the other actions, only the outer exception's message is returned here,
                // after being logged.
                return Ok(new { status = "Error", message = $"Failed to get data. Error: {ex.Message}" });
            }
        }
    }
}
