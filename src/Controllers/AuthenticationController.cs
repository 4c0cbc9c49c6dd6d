/*
 * Exposes login and password endpoints under api/Authentication, handing each posted body to
 * AuthenticationModel and wrapping its Ret result as a JSON object with status, message and data.
 * Only UpdatePassword checks the Authorization header first, through MasterModel.CheckToken, and
 * passes the data from that check on to the model. Every action answers HTTP 200 even on failure:
 * a caught exception becomes status "Error" with the exception text, so callers must read the
 * status field rather than the HTTP code.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using Serilog;

namespace DORNEVIO.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class AuthenticationController : ControllerBase
    {
        /// <summary>
        /// Injected through the constructor and used only by Login, where it is handed to the
        /// model's Login.
        /// </summary>
        private readonly JwtSettings jwtSettings;
        DornevioDbContext db = new DornevioDbContext();
        /// <summary>
        /// Created per controller instance, and ASP.NET Core makes a controller per request by
        /// default, so model instances are not shared between requests.
        /// </summary>
        AuthenticationModel model = new AuthenticationModel();
        MasterModel masterModel = new MasterModel();
        public AuthenticationController(JwtSettings jwtSettings)
        {
            this.jwtSettings = jwtSettings;
        }

        [HttpPost]
        [Route("Login")]
        public IActionResult Login(LoginEntity entity)
        {
            try
            {
                Ret res = model.Login(entity, jwtSettings);
                return Ok(new { status = res.status, message = res.message, data = res.data });
            }
            catch (Exception ex)
            {
                // The inner exception's message is used when there is one, so the text of a
                // wrapped cause reaches the client.
                return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        [HttpPost]
        [Route("UpdatePassword")]
        public IActionResult UpdatePassword(UpdatePasswordEntity entity)
        {
            try
            {
                string token = Request.Headers["Authorization"];
                Ret tokenStatus = masterModel.CheckToken(token);

                // An expired token short-circuits: the token check's own Ret is returned and the
                // model is never called. A null IstokenExpired counts as not expired and is
                // reported as false.
                Ret res = tokenStatus.IstokenExpired == true ? tokenStatus : model.UpdatePassword(entity, tokenStatus.data);

                return Ok(new { status = res.status, IstokenExpired = tokenStatus.IstokenExpired.GetValueOrDefault(), message = res.message, data = res.data });
            }
            catch (Exception ex)
            {
                return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }

        }

        [HttpPost]
        [Route("SendForgotPasswordMail")]
        public IActionResult SendForgotPasswordMail(ServerClass serverclass)
        {
            try
            {
                Ret res = model.GetMailById(serverclass.Email, serverclass.Mobile, serverclass.ServerName);
                // A null result from the model becomes status false with a fixed message instead
                // of an exception.
                if (res != null)
                    return Ok(new { status = res.status, message = res.message, data = res.data });
                else
                    return Ok(new { status = false, message = "Failed to send mail. Please try again later!!" });
            }
            catch (Exception ex)
            {
                Log.Information("Send mail to set password at " + DateTime.Now + " message " + ex.Message);
                return Ok(new { status = "Error", message = "Failed to load data. Error: " + ex.Message });
            }

        }

        [HttpPost]
        [Route("SetPassword")]
        public IActionResult SetPassword(PasswordClass PCEntity)
        {
            try
            {
                Ret res = model.SetPassword(PCEntity);
                // data is included in the response only when the model reports success.
                if (res.status)
                {
                    return Ok(new { status = res.status, message = res.message, data = res.data });
                }
                return Ok(new { status = res.status, message = res.message });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return Ok(new { status = "Error", message = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }

        }

    }
}
