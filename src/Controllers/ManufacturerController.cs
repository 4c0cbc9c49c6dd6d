/*
 * Exposes manufacturer records through POST endpoints under api/Manufacturer, gating each one on
 * the Authorization token and a MasterModel access check before calling ManufacturerModel. Save,
 * GetById and UpdateStatus reject a request with no Authorization header before any check runs.
 * GetAll sends whatever header value it finds to CheckToken. In every action an expired token is
 * answered with the token check's own result, and a failed access check with the access result.
 * Any exception becomes an HTTP 200 error body.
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
    public class ManufacturerController : Controller
    {
        /// <summary>
        /// A new MasterModel and ManufacturerModel exist per controller instance, so each request
        /// gets its own.
        /// </summary>
        MasterModel masterModel = new MasterModel();
        ManufacturerModel model = new ManufacturerModel();

        [HttpPost]
        [Route("Save")]
        public IActionResult Save(ManufacturerEntity entity)
        {
            try
            {
                string token = Request.Headers["Authorization"];
                // Returning here skips both CheckToken and CheckAceess, so a missing header yields
                // a false status with "Unauthorized access!" and no expiry flag.
                if (token == null) { return Ok(new ErrorResponse<bool, string>(false, "Unauthorized access!")); }

                Ret checkToken = masterModel.CheckToken(token);
                Ret checkadmin = masterModel.CheckAceess(true);

                // Expiry takes precedence over access. Save runs only for an unexpired token with
                // a passing access check, and receives checkToken.data along with the entity.
                dynamic data = checkToken.IstokenExpired == true ? checkToken : checkadmin.status ? model.Save(entity, checkToken.data) : checkadmin;
                return Ok(new DataResponse<dynamic, bool, string, dynamic>(data.status, checkToken.IstokenExpired == true, data.message, data.data));
            }
            catch (Exception e)
            {
                // The message comes from the inner exception when one exists, otherwise from the
                // exception itself, and is sent with HTTP 200.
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
                if (token == null) { return Ok(new ErrorResponse<bool, string>(false, "Unauthorized access!")); }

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
        public IActionResult GetAll(OnlyId onlyId)
        {
            try
            {
                // GetAll has no null guard, so an absent header reaches CheckToken as null.
                string token = Request.Headers["Authorization"];
                Ret checkToken = masterModel.CheckToken(token);
                Ret checkadmin = masterModel.CheckAceess(true);

                // onlyId.Id reaches the model only when both checks allow it. Otherwise the
                // failing Ret is returned as is.
                dynamic data = checkToken.IstokenExpired == true ? checkToken : checkadmin.status ? model.GetAll(onlyId.Id) : checkadmin;
                return Ok(new DataResponse<dynamic, bool, string, dynamic>(data.status, checkToken.IstokenExpired == true, data.message, data.data));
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
                if (token == null) { return Ok(new ErrorResponse<bool, string>(false, "Unauthorized access!")); }

                Ret checkToken = masterModel.CheckToken(token);
                Ret checkadmin = masterModel.CheckAceess(true);

                dynamic data = checkToken.IstokenExpired == true ? checkToken : checkadmin.status ? model.UpdateStatus(entity) : checkadmin;
                // The expiry flag is true only when the token check itself was returned as the
                // result.
                return Ok(new DataResponse<dynamic, bool, string, dynamic>(data.status, checkToken.IstokenExpired == true, data.message, data.data));
            }
            catch (Exception e)
            {
                return Ok(new ErrorResponse<string, string>("Error", "Failed to load data. Error: " + (e.InnerException ?? e).Message));
            }
        }
    }
}
