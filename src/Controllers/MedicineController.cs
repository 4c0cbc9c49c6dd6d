/*
 * Serves POST endpoints under api/Medicine that save medicines, fetch one by id, list them, update
 * a medicine's status, and return stock and available-medicine lists. Every action follows the
 * same gate. It reads the Authorization header and runs MasterModel's CheckToken and then
 * CheckAceess(true). If the token is flagged as expired, that token result is returned. Otherwise
 * MedicineModel does the work, but only when access passes, and a failed access check returns its
 * own result. Results and caught exceptions are all wrapped in an HTTP 200 reply, with the outcome
 * carried in the status field.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;

namespace DORNEVIO.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class MedicineController : Controller
    {
        /// <summary>
        /// One MasterModel and one MedicineModel exist per controller instance, and every action
        /// below uses them.
        /// </summary>
        MasterModel masterModel = new MasterModel();

        MedicineModel model = new MedicineModel();

        [HttpPost]
        [Route("Save")]
        public IActionResult Save(MedicineEntity entity)
        {
            try
            {
                string token = Request.Headers["Authorization"];
                // A request without the header gets status false right away, and nothing is
                // checked or saved.
                if (token == null) return Ok(new { status = false, message = "Unauthorized access!" });
                var TokenChk = masterModel.CheckToken(token);
                var AccessChk = masterModel.CheckAceess(true);

                // The token check's own data is passed to Save as its second argument. This is
                // reached only when the token is not flagged as expired and access passed. With
                // IstokenExpired true, the token result is returned whatever the access check
                // said.
                Ret result = TokenChk.IstokenExpired==true ? TokenChk : AccessChk.status ? model.Save(entity, TokenChk.data) : AccessChk;
                
                // Istokenexpired falls back to false when the token check left it null, so the
                // client always gets a boolean there.
                return Ok(new { status = result.status, Istokenexpired = TokenChk.IstokenExpired ?? false, message = result.message, data = result.data });
            }
            catch (Exception ex)
            {
                // Unlike the normal replies, this one has status set to the string "Error" and no
                // data or Istokenexpired field. The text shows the inner exception's message when
                // one exists.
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
                if (token == null) return Ok(new { status = false, message = "Unauthorized access!" });
                var TokenChk = masterModel.CheckToken(token);
                var AccessChk = masterModel.CheckAceess(true);
                // Only obj.Id is passed to the model; the rest of the posted object is not used.
                var result = TokenChk.IstokenExpired==true? TokenChk:AccessChk.status ? model.GetById(obj.Id) : AccessChk;

                return Ok(new { status = result.status, Istokenexpired = TokenChk.IstokenExpired ?? false, message = result.message, data = result.data });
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
                string token = Request.Headers["Authorization"];
                var TokenChk = masterModel.CheckToken(token);
                var AccessChk = masterModel.CheckAceess(true);
                // This version of GetAll takes no request body and calls the model with no
                // arguments. The header value is passed straight to CheckToken.
                var result = TokenChk.IstokenExpired == true ? TokenChk : AccessChk.status ? model.GetAll() : AccessChk;
                return Ok(new { status = result.status, Istokenexpired = TokenChk.IstokenExpired ?? false, message = result.message, data = result.data });
            }
            catch (Exception ex)
            {
                return Ok(new { status = "Error", message = $"Failed to load data. Error: {(ex.InnerException ?? ex).Message}" });
            }
        }

        [HttpPost]
        [Route("UpdateStatus")]
        public IActionResult UpdateStatus(StatusUpdate entity)
        {
            try
            {
                string token = Request.Headers["Authorization"];
                
                if (token == null) return Ok(new { status = false, message = "Unauthorized access!" });
                var TokenChk = masterModel.CheckToken(token);
                var AccessChk = masterModel.CheckAceess(true);
                // The StatusUpdate from the body is passed through unchanged. Any checking of its
                // values is left to the model.
                var result = TokenChk.IstokenExpired == true ? TokenChk : AccessChk.status ? model.UpdateStatus(entity) : AccessChk;
                return Ok(new { status = result.status, Istokenexpired = TokenChk.IstokenExpired ?? false, message = result.message, data = result.data });
            }
            catch (Exception ex)
            {
                return Ok(new { status = "Error", message = $"Failed to load data. Error: {(ex.InnerException ?? ex).Message}" });
            }
        }

        [HttpPost]
        [Route("GetMedicineStock")]
        public IActionResult GetMedicineStock()
        {
            try
            {
                string token = Request.Headers["Authorization"];
                var TokenChk = masterModel.CheckToken(token);
                var AccessChk = masterModel.CheckAceess(true);
                // Stock data is returned only through the same expired-token and access gate. The
                // reply's data field holds whatever the model's result carries.
                var result = TokenChk.IstokenExpired == true ? TokenChk : AccessChk.status ? model.GetMedicineStock() : AccessChk;
                return Ok(new { status = result.status, Istokenexpired = TokenChk.IstokenExpired ?? false, message = result.message, data = result.data });
            }
            catch (Exception ex)
            {
                return Ok(new { status = "Error", message = $"Failed to load data. Error: {(ex.InnerException ?? ex).Message}" });
            }
        }

        [HttpPost]
        [Route("GetAllAvailableMedicine")]
        public IActionResult GetAllAvailableMedicine()
        {
            try
            {
                string token = Request.Headers["Authorization"];
                var TokenChk = masterModel.CheckToken(token);
                var AccessChk = masterModel.CheckAceess(true);
                // Like GetMedicineStock, this takes no body, so the only input is the
                // Authorization header that feeds the token and access checks.
                var result = TokenChk.IstokenExpired == true ? TokenChk : AccessChk.status ? model.GetAllAvailableMedicine() : AccessChk;
                return Ok(new { status = result.status, Istokenexpired = TokenChk.IstokenExpired ?? false, message = result.message, data = result.data });
            }
            catch (Exception ex)
            {
                return Ok(new { status = "Error", message = $"Failed to load data. Error: {(ex.InnerException ?? ex).Message}" });
            }
        }
    }
}
