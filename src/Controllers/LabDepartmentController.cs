/*
 * Serves lab department records through POST endpoints under api/LabDepartment, using the same
 * token-then-access gate as the lab endpoints. Each action passes the Authorization header to
 * MasterModel.CheckToken and checks access with CheckAceess(true). LabDepartmentModel is called
 * only when the token is not marked expired and access succeeded. No action here returns early on
 * a missing header, so the header value reaches CheckToken whether present or not.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Models;
using Microsoft.AspNetCore.Mvc;

namespace DORNEVIO.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class LabDepartmentController : Controller
    {
        /// <summary>
        /// Built with each controller instance, so a fresh pair exists for every request under the
        /// default controller lifetime.
        /// </summary>
        MasterModel masterModel = new MasterModel();
        LabDepartmentModel model = new LabDepartmentModel();

        [HttpPost]
        [Route("Save")]
        public IActionResult Save(LabDepartmentEntity entity)
        {
            // Exceptions from the gate or the model end here as a 200 reply with status "Error"
            // and the innermost available message.
            try
            {
                // A missing header converts to null and is handed to CheckToken unchanged.
                string? Authorization = Request.Headers["Authorization"];             
                var tokenStatus = masterModel.CheckToken(Authorization);
                var accessStatus = masterModel.CheckAceess(true);
                // Example: IstokenExpired null and access successful means model.Save runs with
                // the entity and tokenStatus.data. If the token is expired, tokenStatus itself
                // becomes the reply.
                var data = (tokenStatus.IstokenExpired != true) ? (accessStatus.status ? model.Save(entity, tokenStatus.data) : accessStatus) : tokenStatus;
                // status, message and data come from whichever result won the gate; a null expiry
                // flag becomes false.
                return Ok(new { data.status, tokenExpired = (tokenStatus.IstokenExpired ?? false), data.message, data = data.data });
            }
            catch (Exception ex)
            { return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message }); }
        }


        [HttpPost]
        [Route("GetById")]
        public IActionResult GetById(OnlyId obj)
        {
            try
            {
                var Authorization = Request.Headers["Authorization"];
                var tokenStatus = masterModel.CheckToken(Authorization);
                var accessStatus = masterModel.CheckAceess(true);
                // obj.Id goes to LabDepartmentModel.GetById as received.
                var data = (tokenStatus.IstokenExpired != true) ? (accessStatus.status ? model.GetById(obj.Id) : accessStatus) : tokenStatus;
                return Ok(new { data.status, tokenExpired = (tokenStatus.IstokenExpired ?? false), data.message, data = data.data });
            }
            catch (Exception ex)
            { return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message }); }
        }

        [HttpPost]
        [Route("GetAll")]
        public IActionResult GetAll()
        {
            try
            {
                var Authorization = Request.Headers["Authorization"];
                var tokenStatus = masterModel.CheckToken(Authorization);
                var accessStatus = masterModel.CheckAceess(true);
                // GetAll takes no request body, so only the header decides whether the list is
                // returned.
                var data = (tokenStatus.IstokenExpired != true) ? (accessStatus.status ? model.GetAll() : accessStatus) : tokenStatus;
                return Ok(new { data.status, tokenExpired = (tokenStatus.IstokenExpired ?? false), data.message, data = data.data });
            }
            catch (Exception ex)
            { return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message }); }
        }


        [HttpPost]
        [Route("UpdateStatus")]
        public IActionResult UpdateStatus(StatusUpdate entity)
        {
            try
            {
                var Authorization = Request.Headers["Authorization"];
                var tokenStatus = masterModel.CheckToken(Authorization);
                var accessStatus = masterModel.CheckAceess(true);
                // The StatusUpdate body passes straight to the model once the token and access
                // checks allow it.
                var data = (tokenStatus.IstokenExpired != true) ? (accessStatus.status ? model.UpdateStatus(entity) : accessStatus) : tokenStatus;
                return Ok(new { data.status, tokenExpired = (tokenStatus.IstokenExpired ?? false), data.message, data = data.data });
            }
            catch (Exception ex)
            { return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message }); }
        }

    }


}
