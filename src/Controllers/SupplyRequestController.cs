/*
 * Exposes supply request operations as POST endpoints that share one gate and one response shape.
 * Each action reads the Authorization header, has MasterModel validate the token and check access
 * rights, and only then hands the request to SupplyRequestModel. The write actions also pass the
 * token's data along. Every outcome, including an expired token or denied rights, comes back as
 * HTTP 200 with an envelope of status, istokenExpired, message and data, so callers must read the
 * body rather than the status code.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Models;
using Microsoft.AspNetCore.Mvc;

namespace DORNEVIO.Controllers
{
    [Route("api/[controller]")]
    [ApiController]

    public class SupplyRequestController : Controller
    {
        /// <summary>
        /// ASP.NET Core builds a new controller for each request, so these model instances are per
        /// request too. Within an action they serve the token check, the rights check and the
        /// dispatch.
        /// </summary>
        readonly MasterModel masterModel = new MasterModel();
        readonly SupplyRequestModel model = new SupplyRequestModel();

        [HttpPost]
        [Route("Save")]
        public IActionResult Save(SupplyRequestInfo collection)
        {
            // A request without this header yields a null string here, which goes on to CheckToken
            // unchanged.
            string header = Request.Headers["Authorization"];
            Ret tokenCheck = masterModel.CheckToken(header);
            
            // The rights check takes only the constant true, not the token result, and it runs
            // even when the token has already expired.
            Ret rights = masterModel.CheckAceess(true);
            // Precedence is an expired token first, then denied rights, then the model call. A
            // null IstokenExpired is not equal to true, so it counts as not expired.
            // tokenCheck.data is passed as the second argument to Save.
            Ret ret = (tokenCheck.IstokenExpired == true) ? tokenCheck : (rights.status ? model.Save(collection, tokenCheck.data) : rights);

            return this.Ok(new
            {
                status = ret.status,
                istokenExpired = tokenCheck.IstokenExpired.GetValueOrDefault(),
                message = ret.message,
                data = ret.data
            });
        }
        [HttpPost]
        [Route("AddSupplyRequest")]
        public IActionResult AddSupplyRequest(SupplyRequestInfo collection)
        {
            string header = Request.Headers["Authorization"];
            Ret tokenCheck = masterModel.CheckToken(header);
            
            Ret rights = masterModel.CheckAceess(true);

            // Same gate as Save; only the model method differs.
            Ret ret = (tokenCheck.IstokenExpired == true) ? tokenCheck : (rights.status ? model.AddSupplyRequest(collection, tokenCheck.data) : rights);

            return this.Ok(new
            {
                status = ret.status,
                istokenExpired = tokenCheck.IstokenExpired.GetValueOrDefault(),
                message = ret.message,
                data = ret.data
            });
        }


        [HttpPost]
        [Route("UpdateSupplyRequest")]
        public IActionResult UpdateSupplyRequest(SupplyRequestEntity entity)
        {
            string header = Request.Headers["Authorization"];
            Ret tokenCheck = masterModel.CheckToken(header);

            
            Ret rights = masterModel.CheckAceess(true);
            // Takes the entity type rather than the info type used by the add endpoints.
            Ret ret = (tokenCheck.IstokenExpired == true) ? tokenCheck : (rights.status ? model.UpdateSupplyRequest(entity, tokenCheck.data) : rights);

            return this.Ok(new
            {
                status = ret.status,
                istokenExpired = tokenCheck.IstokenExpired.GetValueOrDefault(),
                message = ret.message,
                data = ret.data
            });
        }

        [HttpPost]
        [Route("GetById")]
        public IActionResult GetById(OnlyId onlyid)
        {
            string header = Request.Headers["Authorization"];
            Ret tokenCheck = masterModel.CheckToken(header);

            
            Ret rights = masterModel.CheckAceess(true);
            // Reads need no token data; only the Id from the body reaches the model.
            Ret ret = (tokenCheck.IstokenExpired == true) ? tokenCheck : (rights.status ? model.GetById(onlyid.Id) : rights);

            return this.Ok(new
            {
                status = ret.status,
                istokenExpired = tokenCheck.IstokenExpired.GetValueOrDefault(),
                message = ret.message,
                data = ret.data
            });
        }

        [HttpPost]
        [Route("GetAll")]
        public IActionResult GetAll()
        {
            string header = Request.Headers["Authorization"];
            Ret tokenCheck = masterModel.CheckToken(header);

            
            Ret rights = masterModel.CheckAceess(true);
            // No request body is read; whatever GetAll returns is placed in data.
            Ret ret = (tokenCheck.IstokenExpired == true) ? tokenCheck : (rights.status ? model.GetAll() : rights);

            return this.Ok(new
            {
                status = ret.status,
                istokenExpired = tokenCheck.IstokenExpired.GetValueOrDefault(),
                message = ret.message,
                data = ret.data
            });
        }

        [HttpPost]
        [Route("UpdateStatus")]
        public IActionResult UpdateStatus(StatusUpdate entity)
        {
            string header = Request.Headers["Authorization"];
            Ret tokenCheck = masterModel.CheckToken(header);

            
            Ret rights = masterModel.CheckAceess(true);
            // Id and Status are unpacked from the body and passed along with the token data.
            Ret ret = (tokenCheck.IstokenExpired == true) ? tokenCheck : (rights.status ? model.UpdateStatus(entity.Id, entity.Status, tokenCheck.data) : rights);

            return this.Ok(new
            {
                status = ret.status,
                istokenExpired = tokenCheck.IstokenExpired.GetValueOrDefault(),
                message = ret.message,
                data = ret.data
            });
        }


    }}
