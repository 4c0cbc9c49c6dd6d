/*
 * Serves package-service records as POST endpoints under api/Service, following one pattern per
 * action. The Authorization header is checked with CheckToken and then CheckAceess(true), and
 * ServiceModel is reached only when the token is not flagged expired and access is granted. Every
 * reply is HTTP 200 carrying status, actoken, message and data, so success or failure lives in the
 * body. Save and GetAll pass the token result's data into the model. GetById and GetByPortfolioId
 * pass only the posted Id.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using DORNEVIO.Models;
using DORNEVIO.Entities;
using DORNEVIO.Helpers;

namespace DORNEVIO.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ServiceController : Controller
    {
        /// <summary>
        /// The models are built with the controller, so each request gets its own instances under
        /// ASP.NET Core's default controller activation.
        /// </summary>
        ServiceModel model = new ServiceModel();
        MasterModel masterModel = new MasterModel();

        [HttpPost]
        [Route("Save")]
        public IActionResult Save(PackageServiceEntity entity)
        {
            try
            {
                string token = Request.Headers["Authorization"];
                Ret check = masterModel.CheckToken(token);
                Ret accesscheck = masterModel.CheckAceess(true);
                // Precedence is expiry first, then access. An expired token returns check. A
                // denied access returns accesscheck. Only otherwise does model.Save run, receiving
                // check.data as well as the entity.
                Ret ret = check.IstokenExpired == true ? check : (accesscheck.status == true) ? model.Save(entity, check.data) : accesscheck;

                // actoken is true only when IstokenExpired is true; a false or null flag both
                // yield false.
                return Ok(new { status = ret.status, actoken = check.IstokenExpired ?? false, message = ret.message, data = ret.data });
            }
            catch (Exception ex)
            {
                // Reported errors use the string status "Error" and prefer the inner exception's
                // message when one exists.
                return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        [HttpPost]
        [Route("GetById")]
        public IActionResult GetById(OnlyId onlyid)
        {
            try
            {
                string token = Request.Headers["Authorization"];
                Ret check = masterModel.CheckToken(token);
                Ret accesscheck = masterModel.CheckAceess(true);
                Ret ret = check.IstokenExpired == true ? check : (accesscheck.status == true) ? model.GetById(onlyid.Id) : accesscheck;

                return Ok(new { status = ret.status, actoken = check.IstokenExpired ?? false, message = ret.message, data = ret.data });
            }
            catch (Exception ex)
            {
                return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        [HttpPost]
        [Route("GetByPortfolioId")]
        public IActionResult GetByPortfolioId(OnlyId onlyid)
        {
            try
            {
                string token = Request.Headers["Authorization"];
                Ret check = masterModel.CheckToken(token);
                Ret accesscheck = masterModel.CheckAceess(true);
                // The posted Id selects services by portfolio rather than by their own key. The
                // same OnlyId body shape serves both lookups.
                Ret ret = check.IstokenExpired == true ? check : (accesscheck.status == true) ? model.GetByPortfolioId(onlyid.Id) : accesscheck;

                return Ok(new { status = ret.status, actoken = check.IstokenExpired ?? false, message = ret.message, data = ret.data });
            }
            catch (Exception ex)
            {
                return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        [HttpPost]
        [Route("GetAll")]
        public IActionResult GetAll()
        {
            try
            {
                string token = Request.Headers["Authorization"];
                Ret check = masterModel.CheckToken(token);
                Ret accesscheck = masterModel.CheckAceess(true);
                // Unlike the Id lookups, GetAll receives check.data, so its result can depend on
                // what CheckToken returned.
                Ret ret = check.IstokenExpired == true ? check : (accesscheck.status == true) ? model.GetAll(check.data) : accesscheck;


                return Ok(new { status = ret.status, actoken = check.IstokenExpired ?? false, message = ret.message, data = ret.data });
            }
            catch (Exception ex)
            {
                return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

       

        [HttpPost]
        [Route("AddServiceImage")]
        public IActionResult AddServiceImage([FromForm] ProfilePhoto entity)
        {

            try
            {
                string token = Request.Headers["Authorization"];
                Ret check = masterModel.CheckToken(token);
                Ret accesscheck = masterModel.CheckAceess(true);
                Ret ret = check.IstokenExpired == true ? check : (accesscheck.status == true) ? model.AddServiceImage(entity) : accesscheck;
                if (ret.status)
                {
                    return Ok(new { status = ret.status, actoken = check.IstokenExpired ?? false, message = ret.message, data = ret.data });
                }
                return Ok(new { status = ret.status, actoken = check.IstokenExpired ?? false, message = ret.message, data = ret.data });
            }
            catch (Exception ex)
            {

                Serilog.Log.Information("GetTermsConditions Config at " + DateTime.Now.ToString() + " message " + ex.Message);
                // This reply carries only status and message; the outer exception's message is
                // used even when an inner one exists.
                return Ok(new { status = "Error", message = "Failed to get data. Error: " + ex.Message });
            }
        }

    }
}
