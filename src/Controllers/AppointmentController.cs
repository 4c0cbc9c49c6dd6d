/*
 * Exposes appointment operations as POST endpoints under api/Appointment, each a thin gate in
 * front of one AppointmentModel method. Every action but the translation one reads the
 * Authorization header and passes it to MasterModel.CheckToken. It then returns either that token
 * result or whatever the model call returns, forwarding the request body and, for some actions,
 * the token result's data. Most actions also consult MasterModel.CheckAceess(true); the others
 * instead require the token result's status to be true. Replies share one envelope of status,
 * IsTokenExpired, message and data, and exceptions become HTTP 200 replies rather than error
 * codes.
 */
using System.Data;
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Models;
using Microsoft.AspNetCore.Mvc;

namespace DORNEVIO.Controllers;

[Route("api/[controller]")]
[ApiController]
public class AppointmentController : ControllerBase
{
    /// <summary>
    /// Created with the controller. ASP.NET Core builds a new controller instance per request by
    /// default, so this model instance and its instance state live for one request only.
    /// </summary>
    AppointmentModel model = new AppointmentModel();
    /// <summary>
    /// Supplies CheckToken and CheckAceess to every gated action. It has the same per-request
    /// lifetime as the model field.
    /// </summary>
    MasterModel masterModel = new MasterModel();
    /// <summary>
    /// To save extra requests and concerns from patient
    /// </summary>
    /// <param name="entity"></param>
    /// <returns>AppointmentId</returns>
    [HttpPost]
    [Route("SaveAppointment")]
    public IActionResult SaveAppointment(AppointmentEntity entity)
    {
        try
        {
            // Header lookup in ASP.NET Core ignores case, so this and the lowercase
            // "authorization" used by later actions read the same header.
            string token = Request.Headers["Authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            // CheckAceess runs on every call, even when the token is already known to be expired.
            // Its result only matters when the token is still live.
            var accessStatus = masterModel.CheckAceess(true);
            // Nested conditional decides the reply. If the token is expired, the token result is
            // returned. If not, the access result is returned when its status is false. Only when
            // the access status is true is the model called. Example: a live token with a failing
            // access check returns the access result's message with status false, and
            // SaveAppointment never runs.
            var ret = tokenstatus.IstokenExpired != true
            ? accessStatus.status
            ? model.SaveAppointment(entity, tokenstatus.data)
            : accessStatus
            : tokenstatus;
            // IsTokenExpired is taken from the token result, not from ret, so it is true only when
            // CheckToken reported expiry, whichever branch supplied ret. The status here is a
            // bool, so accepted and rejected requests both arrive as HTTP 200 and clients must
            // read status.
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            // Reports one level of nesting: a wrapper exception whose inner exception reads
            // "timeout" produces "Failed to load data. Error: timeout". This reply has no
            // IsTokenExpired or data, and its status is the string "Error" rather than a bool.
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// To fetch appointment details for the requested key
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    [HttpPost]
    [Route("GetByAppointmentId")]
    public IActionResult GetByAppointmentId(FetchAppointmentCollection entity)
    {
        // Same gate as SaveAppointment, written as if/else so that the key switch can pick the
        // model method.
        try
        {
            string token = Request.Headers["Authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var accessStatus = masterModel.CheckAceess(true);
            // Starts as an empty Ret so each branch can overwrite it. Every path that reaches the
            // final Ok assigns it first.
            Ret ret = new Ret();
            // An expired token returns at once with IsTokenExpired true, before the key is looked
            // at.
            if (tokenstatus.IstokenExpired == true)
            {
                ret = tokenstatus;
                return Ok(new
                {
                    status = ret.status,
                    IsTokenExpired = tokenstatus.IstokenExpired == true,
                    message = ret.message,
                    data = ret.data
                });
            }
            else if (accessStatus.status)
            {
                // Keys match exactly and case-sensitively, so "AppointmentInfo" or "allergies"
                // fall to the default branch, as does a null key. All five cases pass the same
                // appointmentId; they differ only in which model lookup runs.
                switch (entity.key)
                {
                    case ("appointmentInfo"):
                        ret = model.GetById(entity.appointmentId);
                        break;
                    case ("prescInfo"):
                        ret = model.GetByIdPresc(entity.appointmentId);
                        break;
                    case ("vitalsInfo"):
                        ret = model.GetAppointmentVitalsInfo(entity.appointmentId);
                        break;
                    case ("Allergies"):
                        ret = model.GetAppointmentAllergiesInfo(entity.appointmentId);
                        break;
                    case ("careplan"):
                        ret = model.GetAppointmentCarePlan(entity.appointmentId);
                        break;
                    default:
                        // An unknown key returns without calling the model. This reply omits
                        // IsTokenExpired and data, like the exception replies.
                        return Ok(new
                        {
                            status = "Error",
                            message = "Please submit correct data and try again!!!"
                        });
                }

            }
            else
            {
                // The token is live but the access check failed, so the access result's own status
                // and message go back to the client.
                ret = accessStatus;
            }
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            // Unlike the other actions, this handler logs through Serilog with a server-local
            // timestamp from DateTime.Now. It also reports the outer exception's message, not the
            // inner one.
            Serilog.Log.Information("Save appointment at " + DateTime.Now.ToString() + " message " + ex.Message);

            return Ok(new
            {
                status = "Error",
                message = "Failed to save data. Error: " + ex.Message
            });
        }
    }
    /// <summary>
    /// Lists appointments for the RoleId and UserId in the body, along with the token result's
    /// data. Both ids are nullable and read with .Value only once the gate passes. A body missing
    /// either one throws InvalidOperationException, which the catch turns into an "Error" reply.
    /// </summary>
    [HttpPost]
    [Route("GetAll")]
    public IActionResult GetAll(IdClass entity)
    {
        try
        {
            string token = Request.Headers["Authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var accessStatus = masterModel.CheckAceess(true);
            var ret = tokenstatus.IstokenExpired != true
            ? accessStatus.status
            ? model.GetAll(entity.RoleId.Value, entity.UserId.Value, tokenstatus.data)
            : accessStatus
            : tokenstatus;
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// Takes only an Id from the body. Unlike GetAll, it passes no token data to the model.
    /// </summary>
    [HttpPost]
    [Route("GetAllNew")]
    public IActionResult GetAllNew(OnlyId onlyid)
    {
        try
        {
            string token = Request.Headers["Authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var accessStatus = masterModel.CheckAceess(true);
            var ret = tokenstatus.IstokenExpired != true
            ? accessStatus.status
            ? model.GetAllNew(onlyid.Id)
            : accessStatus
            : tokenstatus;
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }

    /// <summary>
    /// To Update Appointment Timings
    /// </summary>
    /// <param name="obj"></param>
    /// <returns>Status</returns>
    [HttpPost]
    [Route("updateTiming")]
    public IActionResult UpdateTiming(updateTimingEntity obj)
    {
        try
        {
            // Same gate as SaveAppointment. The model receives the timing body together with the
            // data from the token check.
            string token = Request.Headers["Authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var accessStatus = masterModel.CheckAceess(true);
            var ret = tokenstatus.IstokenExpired != true
            ? accessStatus.status
            ? model.UpdateTiming(obj, tokenstatus.data)
            : accessStatus
            : tokenstatus;
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }

    /// <summary>
    /// To Save doctor prescription
    /// </summary>
    /// <param name="entity"></param>
    /// <returns>AppointmentId</returns>
    [HttpPost]
    [Route("SaveAppointmentPrescription")]
    public IActionResult SaveAppointmentPrescription(AppointmentPrescriptionEntity entity)
    {
        try
        {
            string token = Request.Headers["Authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var accessStatus = masterModel.CheckAceess(true);
            // The whole prescription body and the token result's data reach the model; nothing is
            // validated here first.
            var ret = tokenstatus.IstokenExpired != true
            ? accessStatus.status
            ? model.SaveAppointmentPrescription(entity, tokenstatus.data)
            : accessStatus
            : tokenstatus;
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// Calls the same model lookup as the "prescInfo" key of GetByAppointmentId, but takes the id
    /// from OnlyId.Id.
    /// </summary>
    [HttpPost]
    [Route("GetByIdPresc")]
    public IActionResult GetByIdPresc(OnlyId entity)
    {
        try
        {
            string token = Request.Headers["Authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var accessStatus = masterModel.CheckAceess(true);
            var ret = tokenstatus.IstokenExpired != true
            ? accessStatus.status
            ? model.GetByIdPresc(entity.Id)
            : accessStatus
            : tokenstatus;
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// Calls the same model lookup as the "appointmentInfo" key of GetByAppointmentId, with the id
    /// taken from OnlyId.Id.
    /// </summary>
    [HttpPost]
    [Route("GetById")]
    public IActionResult GetById(OnlyId entity)
    {
        try
        {
            string token = Request.Headers["Authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var accessStatus = masterModel.CheckAceess(true);
            var ret = tokenstatus.IstokenExpired != true
            ? accessStatus.status
            ? model.GetById(entity.Id)
            : accessStatus
            : tokenstatus;
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// Only the id reaches the model here; the token data is used for the gate alone.
    /// </summary>
    [HttpPost]
    [Route("GetMedicineForPresc")]
    public IActionResult GetMedicineForPresc(OnlyId obj)
    {
        try
        {
            string token = Request.Headers["Authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var accessStatus = masterModel.CheckAceess(true);
            var ret = tokenstatus.IstokenExpired != true
            ? accessStatus.status
            ? model.GetMedicineForPresc(obj.Id)
            : accessStatus
            : tokenstatus;
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// Forwards the whole StatusUpdate body. UpdatePaymentStatus and UpdateConsentStatus take the
    /// same type and differ only in the model method they call.
    /// </summary>
    [HttpPost]
    [Route("UpdateStatus")]
    public IActionResult UpdateStatus(StatusUpdate entity)
    {
        try
        {
            string token = Request.Headers["Authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var accessStatus = masterModel.CheckAceess(true);
            var ret = tokenstatus.IstokenExpired != true
            ? accessStatus.status
            ? model.UpdateStatus(entity)
            : accessStatus
            : tokenstatus;
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// Uses the second gate, which skips CheckAceess. The token result is returned when it is
    /// expired or when its status is false. Example: IstokenExpired false with status false returns
    /// the token's own message with IsTokenExpired false, and Dashboard is not computed.
    /// </summary>
    [HttpPost]
    [Route("Dashboard")]
    public IActionResult Dashboard(DateWise entity)
    {
        try
        {
            string token = Request.Headers["authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            // Convert.ToInt32 receives the nullable Id boxed, so a missing Id becomes 0 instead of
            // throwing; 42 stays 42. A value outside the int range throws OverflowException, which
            // the catch reports. The token data and both dates pass through unchanged.
            var ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false
            ? tokenstatus
            : model.Dashboard(tokenstatus.data, entity.FromDate, entity.ToDate, Convert.ToInt32(entity.Id));
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// [FromForm] binds the multipart form fields, so uploaded files can come in with the request.
    /// The form and the token result's data go to the model together.
    /// </summary>
    [HttpPost]
    [Route("SaveClinicalPhotography")]
    public IActionResult SaveClinicalPhotography([FromForm] ClinicalPhotographyForm entity)
    {
        try
        {
            string token = Request.Headers["authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false
            ? tokenstatus
            : model.SaveClinicalPhotography(entity, tokenstatus.data);
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// Second gate. Only the id from the body reaches the model.
    /// </summary>
    [HttpPost]
    [Route("GetClinicalPhotography")]
    public IActionResult GetClinicalPhotography(OnlyId onlyid)
    {
        try
        {
            string token = Request.Headers["authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false
            ? tokenstatus
            : model.GetClinicalPhotography(onlyid.Id);

            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// Multipart form binding, as in SaveClinicalPhotography. The token result's data accompanies
    /// the form to the model.
    /// </summary>
    [HttpPost]
    [Route("SaveEndorsementFile")]
    public IActionResult SaveEndorsementFile([FromForm] EndorsementFileForm entity)
    {
        try
        {
            string token = Request.Headers["authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false
            ? tokenstatus
            : model.SaveEndorsementFile(entity, tokenstatus.data);
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// Second gate. The model lookup receives just the id.
    /// </summary>
    [HttpPost]
    [Route("GetEndorsementFile")]
    public IActionResult GetEndorsementFile(OnlyId onlyid)
    {
        try
        {
            string token = Request.Headers["authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false
            ? tokenstatus : model.GetEndorsementFile(onlyid.Id);
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// Same gate and StatusUpdate body as UpdateStatus. Only the model method differs.
    /// </summary>
    [HttpPost]
    [Route("UpdatePaymentStatus")]
    public IActionResult UpdatePaymentStatus(StatusUpdate entity)
    {
        try
        {
            string token = Request.Headers["Authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var accessStatus = masterModel.CheckAceess(true);
            var ret = tokenstatus.IstokenExpired != true
            ? accessStatus.status
            ? model.UpdatePaymentStatus(entity)
            : accessStatus
            : tokenstatus;
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// Same gate and StatusUpdate body as UpdateStatus, routed to the consent update.
    /// </summary>
    [HttpPost]
    [Route("UpdateConsentStatus")]
    public IActionResult UpdateConsentStatus(StatusUpdate entity)
    {
        try
        {
            string token = Request.Headers["Authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var accessStatus = masterModel.CheckAceess(true);
            var ret = tokenstatus.IstokenExpired != true
            ? accessStatus.status
            ? model.UpdateConsentStatus(entity)
            : accessStatus
            : tokenstatus;
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }
    /// <summary>
    /// Takes no body, and the model call gets no arguments. Neither the request nor the token data
    /// narrows the result at this level.
    /// </summary>
    [HttpPost]
    [Route("GetAllTodayAppointmentsById")]
    public IActionResult GetAllTodayAppointmentsById()
    {
        try
        {
            string token = Request.Headers["Authorization"];
            var tokenstatus = masterModel.CheckToken(token);
            var accessStatus = masterModel.CheckAceess(true);
            var ret = tokenstatus.IstokenExpired != true
            ? accessStatus.status
            ? model.GetAllTodayAppointmentsById()
            : accessStatus
            : tokenstatus;
            return Ok(new
            {
                status = ret.status,
                IsTokenExpired = tokenstatus.IstokenExpired == true,
                message = ret.message,
                data = ret.data
            });
        }
        catch (Exception ex)
        {
            return Ok(new
            {
                status = "Error",
                message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
            });
        }
    }

	/// <summary>
	/// Id is read with .Value, so a body without Id throws once the gate passes and comes back as
	/// an "Error" reply. Compare Dashboard, where the same DateWise Id turns into 0. Date is passed
	/// on unchanged.
	/// </summary>
	[HttpPost]
	[Route("GetPhysicianSlots")]
	public IActionResult GetPhysicianSlots(DateWise entity)
	{
		try
		{
			string token = Request.Headers["Authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			var accessStatus = masterModel.CheckAceess(true);
			var ret = tokenstatus.IstokenExpired != true
			? accessStatus.status
				? model.GetPhysicianSlots(entity.Id.Value, entity.Date)
			: accessStatus
			: tokenstatus;
			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}

	/// <summary>
	/// The body and the token result's data go to the model together.
	/// </summary>
	[HttpPost]
	[Route("SaveAppointmentDetails")]
	public IActionResult SaveAppointmentDetails(AppointmentTranEntity entity)
	{
		try
		{
			string token = Request.Headers["Authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			var accessStatus = masterModel.CheckAceess(true);
			var ret = tokenstatus.IstokenExpired != true
			? accessStatus.status
			? model.SaveAppointmentDetails(entity, tokenstatus.data)
			: accessStatus
			: tokenstatus;
			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// Second lookup by id for appointment details. It sits behind the CheckAceess gate, and only
	/// the id reaches the model.
	/// </summary>
	[HttpPost]
	[Route("GetAppointmentDetailsById")]
	public IActionResult GetAppointmentDetailsById(OnlyId onlyid)
	{
		try
		{
			string token = Request.Headers["Authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			var accessStatus = masterModel.CheckAceess(true);
			var ret = tokenstatus.IstokenExpired != true
			? accessStatus.status
			? model.GetAppointmentDetailsById(onlyid.Id)
			: accessStatus
			: tokenstatus;
			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// Forwards the resource body with the token result's data.
	/// </summary>
	[HttpPost]
	[Route("AddAppointmentResources")]
	public IActionResult AddAppointmentResources(AppointmentResourceInfo entity)
	{
		try
		{
			string token = Request.Headers["Authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			var accessStatus = masterModel.CheckAceess(true);
			var ret = tokenstatus.IstokenExpired != true
			? accessStatus.status
			? model.AddAppointmentResources(entity, tokenstatus.data)
			: accessStatus
			: tokenstatus;
			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// Takes the same updateTimingEntity as UpdateTiming, but no token data is passed to the model.
	/// </summary>
	[HttpPost]
	[Route("UpdateInOutTiming")]
	public IActionResult UpdateInOutTiming(updateTimingEntity entity)
	{
		try
		{
			string token = Request.Headers["Authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			var accessStatus = masterModel.CheckAceess(true);
			var ret = tokenstatus.IstokenExpired != true
			? accessStatus.status
			? model.UpdateInOutTiming(entity)
			: accessStatus
			: tokenstatus;
			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// Reads only startTime and endTime from updateTimingEntity; any other fields in the body are
	/// ignored here.
	/// </summary>
	[HttpPost]
	[Route("GetAvlPhysiciansBetweenGivenSlots")]
	public IActionResult GetAvlPhysiciansBetweenGivenSlots(updateTimingEntity entity)
	{
		try
		{
			string token = Request.Headers["Authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			var accessStatus = masterModel.CheckAceess(true);
			var ret = tokenstatus.IstokenExpired != true
			? accessStatus.status
			? model.GetAvlPhysiciansBetweenGivenSlots(entity.startTime, entity.endTime)
			: accessStatus
			: tokenstatus;
			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// Same shape as the physician query: only startTime and endTime reach the model.
	/// </summary>
	[HttpPost]
	[Route("GetAvlDriversBetweenGivenSlots")]
	public IActionResult GetAvlDriversBetweenGivenSlots(updateTimingEntity entity)
	{
		try
		{
			string token = Request.Headers["Authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			var accessStatus = masterModel.CheckAceess(true);
			var ret = tokenstatus.IstokenExpired != true
			? accessStatus.status
			? model.GetAvlDriversBetweenGivenSlots(entity.startTime, entity.endTime)
			: accessStatus
			: tokenstatus;
			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// Takes no body. The model call has no arguments, so the request contributes nothing beyond
	/// passing the gate.
	/// </summary>
	[HttpPost]
	[Route("GetCompletedAppointmentDetails")]
	public IActionResult GetCompletedAppointmentDetails()
	{
		try
		{
			string token = Request.Headers["Authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			var accessStatus = masterModel.CheckAceess(true);
			var ret = tokenstatus.IstokenExpired != true
			? accessStatus.status
			? model.GetCompletedAppointmentDetails()
			: accessStatus
			: tokenstatus;
			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	
	/// <summary>
	/// Second gate on one line. A token result that is expired or has a false status comes back as
	/// is; otherwise the deletion runs for the given id.
	/// </summary>
	[HttpPost]
	[Route("DeleteClinicalPhotography")]
	public IActionResult DeleteClinicalPhotography(OnlyId onlyid)
	{
		try
		{
			string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			Ret ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : model.DeleteClinicalPhotography(onlyid.Id);

			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}

	/// <summary>
	/// Second gate. Only the id reaches the model.
	/// </summary>
	[HttpPost]
	[Route("DeletePatientEducation")]
	public IActionResult DeletePatientEducation(OnlyId onlyid)
	{
		try
		{
			string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			Ret ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : model.DeletePatientEducation(onlyid.Id);

			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// Second gate. The payment body goes to the model without the token data.
	/// </summary>
	[HttpPost]
	[Route("AddAppointmentPayment")]
	public IActionResult AddAppointmentPayment(AppointmentPaymentEntity entity)
	{
		try
		{
			string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			Ret ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : model.AddAppointmentPayment(entity);

			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// Takes no body. Once the token passes the second gate, the model is called with no arguments.
	/// </summary>
	[HttpPost]
	[Route("GetAllAppointmentPayment")]
	public IActionResult GetAllAppointmentPayment()
	{
		try
		{
			string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			var ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : model.GetAllAppointmentPayment();

			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// Takes no body. The only input to the model is the token result's data, so what comes back
	/// depends on the token alone.
	/// </summary>
	[HttpPost]
	[Route("GetAppointmentPaymentById")]
	public IActionResult GetAppointmentPaymentById()
	{
		try
		{
			string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			Ret ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : model.GetAppointmentPaymentById(tokenstatus.data);
			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// Second gate. The timing body goes to the driver timing update without token data.
	/// </summary>
	[HttpPost]
	[Route("UpdateDriverInOutTiming")]
	public IActionResult UpdateDriverInOutTiming(updateTimingEntity obj)
	{
		try
		{
			string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			Ret ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : model.UpdateDriverInOutTiming(obj);

			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// The only async action. The model call is awaited only when the gate passes; an expired or
	/// failed token returns without awaiting anything. Because the await sits inside the try, an
	/// exception from the awaited call reaches the same catch as synchronous ones.
	/// </summary>
	[HttpPost]
	[Route("GetZohoPaymentModes")]
	public async Task<IActionResult> GetZohoPaymentModes(PatientDetails entity)
	{
		try
		{
			string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			Ret res = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : await model.GetZohoPaymentMode(entity);

			return Ok(new
			{
				status = res.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = res.message,
				data = res.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// AppointmentId and DriverId are both read with .Value once the gate passes. Missing either
	/// one throws InvalidOperationException, which becomes an "Error" reply before any assignment.
	/// </summary>
	[HttpPost]
	[Route("AssignDriver")]
	public IActionResult AssignDriver(IdClass entity)
	{
		try
		{
			string token = Request.Headers["Authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			var accessStatus = masterModel.CheckAceess(true);
			var ret = tokenstatus.IstokenExpired != true
			? accessStatus.status
			? model.AssignDriver(entity.AppointmentId.Value, entity.DriverId.Value)
			: accessStatus
			: tokenstatus;
			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// The appointment id and the reason go to the model as separate arguments taken from the body.
	/// </summary>
	[HttpPost]
	[Route("CancelAppointments")]
	public IActionResult CancelAppointments(cancelation entity)
	{
		try
		{
			string token = Request.Headers["Authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			var accessStatus = masterModel.CheckAceess(true);
			var ret = tokenstatus.IstokenExpired != true
			? accessStatus.status
			? model.CancelAppointments(entity.AppointmentId, entity.CancelationReason)
			: accessStatus
			: tokenstatus;
			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// Clients call the plural route "SavePackageAppointments", not the method name. The model
	/// method invoked is SavePackageAppointmentado, with the token result's data.
	/// </summary>
	[HttpPost]
	[Route("SavePackageAppointments")]
	public IActionResult SavePackageAppointment(PackageAppointment entity)
	{
		try
		{
			string token = Request.Headers["Authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			var accessStatus = masterModel.CheckAceess(true);
			var ret = tokenstatus.IstokenExpired != true
			? accessStatus.status
			? model.SavePackageAppointmentado(entity, tokenstatus.data)
			: accessStatus
			: tokenstatus;
			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
    
	/// <summary>
	/// The route name ends in ById, but the whole updateTimingEntity goes to MarkAsCompleted.
	/// </summary>
	[HttpPost]
	[Route("MarkAsCompletedById")]
	public IActionResult MarkAsCompletedById(updateTimingEntity obj)
	{
		try
		{
            string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			Ret ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : model.MarkAsCompleted(obj);

			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}

	/// <summary>
	/// Reuses ClinicalPhotographyForm for consultation uploads and binds it from the multipart
	/// form. The token result's data goes to the model too.
	/// </summary>
	[HttpPost]
	[Route("UploadConsultationDocuments")]
	public IActionResult UploadConsultationDocuments([FromForm] ClinicalPhotographyForm entity)
	{
		try
		{
			string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			Ret ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : model.UploadConsultationDocuments(entity, tokenstatus.data);

			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// Clients call the plural route "DeleteConsultationDocuments", while the method and the model
	/// call are singular.
	/// </summary>
	[HttpPost]
	[Route("DeleteConsultationDocuments")]
	public IActionResult DeleteConsultationDocument(OnlyId onlyid)
	{
		try
		{
			string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			Ret ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : model.DeleteConsultationDocument(onlyid.Id);

			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	/// <summary>
	/// Second gate. The id from the body is the model's only input.
	/// </summary>
	[HttpPost]
	[Route("GetConsultationDocuments")]
	public IActionResult GetConsultationDocuments(OnlyId onlyid)
	{
		try
		{
			string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			Ret ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : model.GetConsultationDocuments(onlyid.Id);

			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}
	
	/// <summary>
	/// Second gate. The vitals body goes to the model without token data.
	/// </summary>
	[HttpPost]
	[Route("SaveAppointmentVitals")]
	public IActionResult SaveAppointmentVitals(AppointmentVitalsEntity entity)
	{
		try
		{
			string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			Ret ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : model.SaveAppointmentVitals(entity);

			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}

	/// <summary>
	/// Accepts an AppointmentCollection body and forwards it unchanged to the allergies save.
	/// </summary>
	[HttpPost]
	[Route("SaveAppointmentAllergies")]
	public IActionResult SaveAppointmentAllergies(AppointmentCollection entity)
	{
		try
		{
			string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			Ret ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : model.SaveAppointmentAllergies(entity);

			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}

	/// <summary>
	/// Second gate. The care plan body goes to the model with the token result's data.
	/// </summary>
	[HttpPost]
	[Route("SaveAppointmentCarePlan")]
	public IActionResult SaveAppointmentCarePlan(AppointmentCarePlanEntity entity)
	{
		try
		{
			string token = Request.Headers["authorization"];
			var tokenstatus = masterModel.CheckToken(token);
			Ret ret = tokenstatus.IstokenExpired == true || tokenstatus.status == false ? tokenstatus : model.SaveAppointmentCarePlan(entity, tokenstatus.data);

			return Ok(new
			{
				status = ret.status,
				IsTokenExpired = tokenstatus.IstokenExpired == true,
				message = ret.message,
				data = ret.data
			});
		}
		catch (Exception ex)
		{
			return Ok(new
			{
				status = "Error",
				message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message
			});
		}
	}

	/// <summary>
	/// Reads no header and calls neither CheckToken nor CheckAceess. The reply is the bare string
	/// returned by CommonLogic.TranslateText, not the status/message/data envelope.
	/// </summary>
	[HttpPost]
	[Route("TranslationPlainTextToArabic")]
	public IActionResult TranslationPlainToArabic(TranslateEntity translateEntity)
	{
		try
		{
			string result = CommonLogic.TranslateText(translateEntity.PlainText);
			return Ok(result);

		}
		catch (Exception ex)
		{
			// On failure the reply holds only the exception's own message, with no status field,
			// unlike the other actions.
			return Ok(new
			{
				message = ex.Message
			});
		}
	}

}
