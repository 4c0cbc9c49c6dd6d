/*
 * Serves user routes, each a POST handing its body to a UserModel method. All but RegisterPatient
 * go through CheckedController.Checked, so they need an unexpired token and a passing access check
 * before the model runs. RegisterPatient calls the model directly, catches its own errors and
 * leaves IstokenExpired out of the answer. Save, UpdateStatus, UpdateUserStatus and
 * GetClinicianPortfolio pass the token data to the model. AddProfilePhoto and UploadWhatsappDocs
 * bind form data, and the rest bind JSON.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Models;
using Microsoft.AspNetCore.Mvc;
using Serilog;

namespace DORNEVIO.Controllers
{
    /// <summary>
    /// Routes sit under api/User, e.g. api/User/Save.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class UserController : CheckedController
    {
        /// <summary>
        /// New for each controller instance, so one per request under ASP.NET Core's default
        /// activation.
        /// </summary>
        UserModel model = new UserModel();

        /// <summary>
        /// The UserCollection body and the token data both go to the model.
        /// </summary>
        [HttpPost]
        [Route("Save")]
        public IActionResult Save(UserCollection entity) => Checked(jwtData => model.Save(entity, jwtData));

        // a patient registering himself: no token yet
        [HttpPost]
        [Route("RegisterPatient")]
        public IActionResult RegisterPatient(RegisterPatientEntity entity)
        {
            try
            {
                // The model is called at once with no token or access check, and its Ret is copied
                // out field by field in an HTTP 200.
                Ret res = model.RegisterPatient(entity);
                return this.Ok(new { status = res.status, message = res.message, data = res.data });
            }
            catch (Exception ex)
            {
                // Written through Serilog's static Log at Information level, in the same shape as
                // Checked's log line but with a fixed route name.
                Log.Information("RegisterPatient at " + DateTime.Now + " message " + ex.Message);
                // This message includes exception text: the inner exception's message when there
                // is one, otherwise the exception's own.
                return this.Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        [HttpPost]
        [Route("GetById")]
        public IActionResult GetById(OnlyId onlyid) => Checked(jwtData => model.GetById(onlyid.Id));

        [HttpPost]
        [Route("GetAll")]
        public IActionResult GetAll() => Checked(jwtData => model.GetAll());

        [HttpPost]
        [Route("UpdateTermsCondStatus")]
        public IActionResult UpdateTermsCondStatus(TermsConditionStatus entity) => Checked(jwtData => model.UpdateTermsCondStatus(entity));

        /// <summary>
        /// [FromForm] binds ProfilePhoto from form fields; UploadWhatsappDocs below does the same.
        /// </summary>
        [HttpPost]
        [Route("AddProfilePhoto")]
        public IActionResult AddProfilePhoto([FromForm] ProfilePhoto entity) => Checked(jwtData => model.AddProfilePhoto(entity));

        [HttpPost]
        [Route("GetProfilePhoto")]
        public IActionResult GetProfilePhoto(OnlyId onlyid) => Checked(jwtData => model.GetProfilePhoto(onlyid.Id));

        [HttpPost]
        [Route("UploadWhatsappDocs")]
        public IActionResult UploadWhatsappDocs([FromForm] WhatsappDocs entity) => Checked(jwtData => model.UploadWhatsappDocs(entity));

        [HttpPost]
        [Route("UpdateUserProfile")]
        public IActionResult UpdateUserProfile(UserProfileEntity entity) => Checked(jwtData => model.UpdateUserProfile(entity));

        [HttpPost]
        [Route("UpdateStatus")]
        public IActionResult UpdateStatus(OnlyId onlyid) => Checked(jwtData => model.UpdateStatus(onlyid.Id, jwtData));

        [HttpPost]
        [Route("UpdateUserStatus")]
        public IActionResult UpdateUserStatus(StatusUpdate entity) => Checked(jwtData => model.UpdateUserStatus(entity.Id, entity.Status, jwtData));

        /// <summary>
        /// No body; the token data is the model's only input.
        /// </summary>
        [HttpPost]
        [Route("GetClinicianPortfolio")]
        public IActionResult GetClinicianPortfolio() => Checked(jwtData => model.GetClinicianPortfolio(jwtData));
    }
}
