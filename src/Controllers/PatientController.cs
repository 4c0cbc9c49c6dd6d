/*
 * Serves patient routes, each a POST whose body goes to a PatientModel method inside
 * CheckedController.Checked. Checked reads the Authorization header and checks the token, then
 * access. Only when the token has not expired and access passes does it run the lambda, handing it
 * the token's data. PatientSave, SavePatientEducation, SavePatientNote and
 * SavePatientFamilyMembers pass that data on to the model; the other routes ignore it. Checked
 * answers with HTTP 200 carrying status, IstokenExpired, message and data, or with status "Error"
 * when anything throws.
 */
using DORNEVIO.Entities;
using DORNEVIO.Models;
using Microsoft.AspNetCore.Mvc;

namespace DORNEVIO.Controllers
{
    /// <summary>
    /// [controller] takes the class name without "Controller", so routes read
    /// api/Patient/PatientSave and so on; every action here is a POST, reads included.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class PatientController : CheckedController
    {
        /// <summary>
        /// Created with each controller instance; ASP.NET Core builds a new controller per request
        /// by default, so requests do not share this model.
        /// </summary>
        PatientModel model = new PatientModel();

        /// <summary>
        /// Checked fills its route argument from the calling member's name, so an exception here is
        /// logged under PatientSave.
        /// </summary>
        [HttpPost]
        [Route("PatientSave")]
        public IActionResult PatientSave(PatientEntity entity) => Checked(jwtData => model.PatientSave(entity, jwtData));

        [HttpPost]
        [Route("GetAllPatientinfo")]
        public IActionResult GetAllPatientinfo(OnlyId onlyid) => Checked(jwtData => model.GetAllPatientinfo(onlyid.Id));

        /// <summary>
        /// No body is bound; the lambda drops the token data and calls GetAllPatient with no
        /// arguments.
        /// </summary>
        [HttpPost]
        [Route("GetAllPatient")]
        public IActionResult GetAllPatient() => Checked(jwtData => model.GetAllPatient());

        [HttpPost]
        [Route("SendPatientRegistrationMail")]
        public IActionResult SendPatientRegistrationMail(OnlyId onlyid) => Checked(jwtData => model.SendPatientRegistrationMail(onlyid.Id));

        [HttpPost]
        [Route("SavePatientVitals")]
        public IActionResult SavePatientVitals(PatientVitalsEntity entity) => Checked(jwtData => model.SavePatientVitals(entity));

        [HttpPost]
        [Route("GetPatientVitals")]
        public IActionResult GetPatientVitals(OnlyId onlyid) => Checked(jwtData => model.GetPatientVitals(onlyid.Id));

        [HttpPost]
        [Route("SavePatientAddress")]
        public IActionResult SavePatientAddress(PatientAddressEntity entity) => Checked(jwtData => model.SavePatientAddress(entity));

        /// <summary>
        /// [FromForm] binds this body from form fields rather than from the JSON body the other
        /// actions use; the token data goes to the model as well.
        /// </summary>
        [HttpPost]
        [Route("SavePatientEducation")]
        public IActionResult SavePatientEducation([FromForm] PatientEducationForm entity) => Checked(jwtData => model.SavePatientEducation(entity, jwtData));

        [HttpPost]
        [Route("GetPatientEducation")]
        public IActionResult GetPatientEducation(OnlyId onlyid) => Checked(jwtData => model.GetPatientEducation(onlyid.Id));

        [HttpPost]
        [Route("SavePatientNote")]
        public IActionResult SavePatientNote(PatientNoteEntity entity) => Checked(jwtData => model.SavePatientNote(entity, jwtData));

        [HttpPost]
        [Route("GetPatientNoteById")]
        public IActionResult GetPatientNoteById(OnlyId onlyid) => Checked(jwtData => model.GetPatientNoteById(onlyid.Id));

        [HttpPost]
        [Route("GetAllPatientNote")]
        public IActionResult GetAllPatientNote(OnlyId onlyid) => Checked(jwtData => model.GetAllPatientNote(onlyid.Id));

        [HttpPost]
        [Route("SavePatientFamilyMembers")]
        public IActionResult SavePatientFamilyMembers(UserdataFamilyMembersEntity entity) => Checked(jwtData => model.SavePatientFamilyMembers(entity, jwtData));

        [HttpPost]
        [Route("GetPatientFamilyMembers")]
        public IActionResult GetPatientFamilyMembers(OnlyId onlyid) => Checked(jwtData => model.GetPatientFamilyMembers(onlyid.Id));
    }
}
