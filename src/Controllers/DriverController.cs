/*
 * Saves and reads driver records for the api/Driver routes, with each action using the same gate:
 * read the Authorization header, run MasterModel.CheckToken and CheckAceess(true), then call
 * DriverModel only if the token is not expired and access is allowed. Results are returned as HTTP
 * 200 with status, IstokenExpired, message and data. Exceptions are logged through Serilog with
 * the current time and returned as status "Error", without an IstokenExpired field.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using System;
using System.Collections.Generic;

namespace DORNEVIO.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class DriverController : Controller
    {
        MasterModel masterModel = new MasterModel();
        DriverModel model = new DriverModel();
        [HttpPost]
        [Route("Save")]
        public IActionResult Save(DriverClass entity)
        {
            try
            {
                string token = this.Request.Headers["Authorization"];
                Ret tokenStatus = masterModel.CheckToken(token);
                Ret accessStatus = masterModel.CheckAceess(true);

                // Save alone passes the token check's data to the model along with the posted
                // driver; GetById and GetAll call the model with only the id or with nothing.
                Ret res = tokenStatus.IstokenExpired == true ? tokenStatus : accessStatus.status ? model.Save(entity, tokenStatus.data) : accessStatus;
                return this.Ok(new { status = res.status, IstokenExpired = tokenStatus.IstokenExpired.GetValueOrDefault(), message = res.message, data = res.data });
            }
            catch (Exception ex)
            {
                // Logs at Information level with the local time concatenated into the text, then
                // answers 200 with the exception message.
                Log.Information("SaveEmployeeEducation at " + DateTime.Now + " message " + ex.Message);
                return this.Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        [HttpPost]
        [Route("GetById")]
        public IActionResult GetById(OnlyId onlyid)
        {
            try
            {
                string token = this.Request.Headers["Authorization"];
                Ret tokenStatus = masterModel.CheckToken(token);
                Ret accessStatus = masterModel.CheckAceess(true);

                // The id comes from the posted OnlyId body, not from the route or query string.
                var res = tokenStatus.IstokenExpired == true ? tokenStatus : accessStatus.status ? model.GetById(onlyid.Id) : accessStatus;
                return this.Ok(new { status = res.status, IstokenExpired = tokenStatus.IstokenExpired.GetValueOrDefault(), message = res.message, data = res.data });
            }
            catch (Exception ex)
            {
                Log.Information("GetById at " + DateTime.Now + " message " + ex.Message);
                return this.Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        /// <summary>
        /// Read-only but mapped to POST, so clients must post to api/Driver/GetAll with the token
        /// in the header.
        /// </summary>
        [HttpPost]
        [Route("GetAll")]
        public IActionResult GetAll()
        {
            try
            {
                string token = this.Request.Headers["Authorization"];
                Ret tokenStatus = masterModel.CheckToken(token);
                Ret accessStatus = masterModel.CheckAceess(true);

                var res = tokenStatus.IstokenExpired == true ? tokenStatus : accessStatus.status ? model.GetAll() : accessStatus;
                return this.Ok(new { status = res.status, IstokenExpired = tokenStatus.IstokenExpired.GetValueOrDefault(), message = res.message, data = res.data });
            }
            catch (Exception ex)
            {
                Log.Information("GetAll at " + DateTime.Now + " message " + ex.Message);
                return this.Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }
    }
}
