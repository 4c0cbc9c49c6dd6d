/*
 * Exposes ambulance save and lookup as POST endpoints under api/Ambulance, each following one
 * pattern: read the Authorization header, check it through MasterModel, check access, then call
 * AmbulanceModel only when the token is not expired and access is granted. Every outcome,
 * including caught exceptions, is returned as HTTP 200 with a status, expiry flag, message and
 * data, so clients must read the body rather than the HTTP code.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Models;
using Microsoft.AspNetCore.Mvc;

namespace DORNEVIO.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class AmbulanceController : Controller
    {
        /// <summary>
        /// Created with each controller instance rather than injected, so each instance holds its
        /// own model objects.
        /// </summary>
        private MasterModel masterModel = new MasterModel();
        private AmbulanceModel model = new AmbulanceModel();
        [HttpPost]
        [Route("Save")]
        public IActionResult Save(AmbulanceEntity entity)
        {
            try
            {
                string token = Request.Headers["Authorization"];
                Ret dbtoken = masterModel.CheckToken(token);
                Ret permission = masterModel.CheckAceess(true);
                // An expired token takes priority over the permission result; otherwise the data
                // from the token check is passed to Save with the entity.
                Ret ret = (dbtoken.IstokenExpired == true) ? dbtoken : (permission.status ? model.Save(entity, dbtoken.data) : permission);
                // IsTokenExpired is nullable on Ret, and a null value is reported as false.
                return Ok(new { status = ret.status, IsTokenExpired = dbtoken.IstokenExpired ?? false, message = ret.message, data = ret.data });
            }
            catch (Exception ex) { return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message }); }
        }
        [HttpPost]
        [Route("GetById")]
        public IActionResult GetById(OnlyId onlyid)
        {
            try
            {
                string token = Request.Headers["Authorization"];
                Ret dbtoken = masterModel.CheckToken(token);
                Ret permission = masterModel.CheckAceess(true);
                // Follows the same decision order as Save, but only the Id from the request body
                // reaches the model.
                Ret ret = (dbtoken.IstokenExpired == true) ? dbtoken : (permission.status ? model.GetById(onlyid.Id) : permission);
                return Ok(new { status = ret.status, IsTokenExpired = dbtoken.IstokenExpired ?? false, message = ret.message, data = ret.data });
            }
            catch (Exception ex) { return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message }); }
        }
        [HttpPost]
        [Route("GetAll")]
        public IActionResult GetAll()
        {
            try
            {
                string token = Request.Headers["Authorization"];
                Ret dbtoken = masterModel.CheckToken(token);
                Ret permission = masterModel.CheckAceess(true);
                // Takes no filter, so the model decides what the full list contains.
                Ret ret = (dbtoken.IstokenExpired == true) ? dbtoken : (permission.status ? model.GetAll() : permission);
                return Ok(new { status = ret.status, IsTokenExpired = dbtoken.IstokenExpired ?? false, message = ret.message, data = ret.data });
            }
            catch (Exception ex) { return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message }); }
        }
    }
}
