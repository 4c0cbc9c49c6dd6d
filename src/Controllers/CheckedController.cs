using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using System.Runtime.CompilerServices;

namespace DORNEVIO.Controllers
{
    // the base of PatientController and UserController: each route runs its model's job behind the token and access check
    // of the other controllers (MasterModel.CheckToken, CheckAceess) and answers as DriverController does, an error without the exception's text
    public abstract class CheckedController : Controller
    {
        MasterModel masterModel = new MasterModel();

        /// <summary>
        /// route defaults to the calling action's name through CallerMemberName, so the log line
        /// names the action without each caller passing it.
        /// </summary>
        protected IActionResult Checked(Func<JWT.JwtStatus, Ret> job, [CallerMemberName] string route = "")
        {
            try
            {
                string token = (string)this.Request.Headers["Authorization"];
                Ret tokenStatus = masterModel.CheckToken(token);
                Ret accessStatus = masterModel.CheckAceess(true);

                // job is called only when the token is not expired and access is granted, and it
                // receives the token's data.
                Ret res = tokenStatus.IstokenExpired == true ? tokenStatus : accessStatus.status ? job(tokenStatus.data) : accessStatus;
                return this.Ok(new { status = res.status, IstokenExpired = tokenStatus.IstokenExpired.GetValueOrDefault(), message = res.message, data = res.data });
            }
            catch (Exception ex)
            {
                Log.Information(route + " at " + DateTime.Now + " message " + ex.Message);
                return this.Ok(new { status = "Error", message = "Failed to load data." });
            }
        }
    }
}
