/*
 * Exposes lab test records through POST endpoints under api/LabTest, each passing the request to
 * LabTestModel and wrapping the returned status, message and data in a JSON response. Save,
 * GetById and UpdateStatus first check the Authorization token and access through MasterModel.
 * They reach the model only when the token has not expired and the access check passes. GetAll,
 * GetAllFilteredLabTests and GetLabTestsByPackageId go straight to the model. Every action catches
 * exceptions and returns them with HTTP 200 as an error body.
 */
using System;
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Models;
using DORNEVIO.Responses;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace DORNEVIO.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class LabTestController : Controller
    {
        /// <summary>
        /// Both models are created with each controller instance, which ASP.NET Core builds per
        /// request by default, so no state in them outlives a request.
        /// </summary>
        MasterModel masterModel = new MasterModel();
        LabTestModel model = new LabTestModel();

        [HttpPost]
        [Route("Save")]
        public IActionResult Save(LabTestEntity entity)
        {
            try
            {
                // The header's StringValues converts to string: null when the header is absent,
                // comma-joined if it is sent more than once. There is no null check here, so a
                // missing header goes straight to CheckToken.
                string token = Request.Headers["Authorization"];
                Ret checkToken = masterModel.CheckToken(token);
                // CheckAceess runs on every call, before the token result is looked at, and is
                // given no token.
                Ret checkadmin = masterModel.CheckAceess(true);

                // Expiry is tested first, so an expired token returns CheckToken's own Ret even
                // when access passes. Save runs only for an unexpired token with checkadmin.status
                // true, and receives checkToken.data. Otherwise the checkadmin result is returned
                // unchanged.
                dynamic data = checkToken.IstokenExpired == true ? checkToken : checkadmin.status ? model.Save(entity, checkToken.data) : checkadmin;
                // dynamic lets status, message and data be read by name from whichever object was
                // chosen. The second argument is the expiry flag, which is true only when the
                // first branch was taken.
                return Ok(new DataResponse<dynamic, bool, string, dynamic>(data.status, checkToken.IstokenExpired == true, data.message, data.data));
            }
            catch (Exception e)
            {
                // All failures answer HTTP 200 with an "Error" body and unwrap only one level: an
                // exception whose InnerException says "timeout" yields "Failed to load data.
                // Error: timeout".
                return Ok(new ErrorResponse<string, string>("Error", "Failed to load data. Error: " + (e.InnerException ?? e).Message));
            }
        }

        [HttpPost]
        [Route("GetById")]
        public IActionResult GetById(OnlyId obj)
        {
            try
            {
                string token = Request.Headers["Authorization"];
                Ret checkToken = masterModel.CheckToken(token);
                Ret checkadmin = masterModel.CheckAceess(true);

                dynamic data = checkToken.IstokenExpired == true ? checkToken : checkadmin.status ? model.GetById(obj.Id) : checkadmin;
                return Ok(new DataResponse<dynamic, bool, string, dynamic>(data.status, checkToken.IstokenExpired == true, data.message, data.data));
            }
            catch (Exception e)
            {
                return Ok(new ErrorResponse<string, string>("Error", "Failed to load data. Error: " + (e.InnerException ?? e).Message));
            }
        }

        [HttpPost]
        [Route("GetAll")]
        public IActionResult GetAll()
        {
            try
            {
                // No header is read and no check is made, so the expiry flag in the reply is fixed
                // at false.
                Ret data = model.GetAll();
                return Ok(new DataResponse<dynamic, bool, string, dynamic>(data.status, false, data.message, data.data));
            }
            catch (Exception e)
            {
                return Ok(new ErrorResponse<string, string>("Error", "Failed to load data. Error: " + (e.InnerException ?? e).Message));
            }
        }

        [HttpPost]
        [Route("GetAllFilteredLabTests")]
        public IActionResult GetAllFilteredLabTests(OnlyId onlyId)
        {
            try
            {
                Ret data = model.GetAllFilteredLabTests(onlyId.Id);
                // Uses the three-argument DataResponses form, which carries no expiry flag at all.
                return Ok(new DataResponses<dynamic, string, dynamic>(data.status, data.message, data.data));
            }
            catch (Exception e)
            {
                return Ok(new ErrorResponse<string, string>("Error", "Failed to load data. Error: " + (e.InnerException ?? e).Message));
            }
        }

        [HttpPost]
        [Route("UpdateStatus")]
        public IActionResult UpdateStatus(StatusUpdate entity)
        {
            try
            {
                string token = Request.Headers["Authorization"];
                Ret checkToken = masterModel.CheckToken(token);
                Ret checkadmin = masterModel.CheckAceess(true);

                dynamic data = checkToken.IstokenExpired == true ? checkToken : checkadmin.status ? model.UpdateStatus(entity) : checkadmin;
                return Ok(new DataResponse<dynamic, bool, string, dynamic>(data.status, checkToken.IstokenExpired == true, data.message, data.data));

            }
            catch (Exception e)
            {
                return Ok(new ErrorResponse<string, string>("Error", "Failed to load data. Error: " + (e.InnerException ?? e).Message));
            }
        }

        [HttpPost]
        [Route("GetLabTestsByPackageId")]
        public IActionResult GetLabTestsByPackageId(OnlyId onlyId)
        {
            try
            {
                // Like the filtered list, this reads no token and passes the body's Id straight to
                // the model.
                Ret data = model.GetLabTestsByPackageId(onlyId.Id);
                return Ok(new DataResponses<dynamic, string, dynamic>(data.status, data.message, data.data));
            }
            catch (Exception e)
            {
                return Ok(new ErrorResponse<string, string>("Error", "Failed to load data. Error: " + (e.InnerException ?? e).Message));
            }
        }
    }
}
