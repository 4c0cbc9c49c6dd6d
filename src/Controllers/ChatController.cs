/*
 * Stores and reads chat messages over HTTP and pushes each newly saved message to SignalR clients
 * through the injected ChatHub context. Both actions read the Authorization header and run the
 * access check, then call ChatModel only when the token is not expired and access is granted.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORNEVIO.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ChatController : Controller
    {
        private readonly IHubContext<ChatHub> _hubContext;

        MasterModel masterModel = new MasterModel();
        ChatModel model = new ChatModel();
        /// <summary>
        /// Overwritten by each Save with the chosen result's data; it belongs to one controller
        /// instance and holds nothing between requests.
        /// </summary>
        ChatEntity chatEntity = new ChatEntity();
        public ChatController(IHubContext<ChatHub> hubContext)
        {
            _hubContext = hubContext;
        }

        [HttpPost]
        [Route("Save")]
        public async Task<IActionResult> Save(ChatEntity entity)
        {
            string token = this.Request.Headers["Authorization"];
            Ret tokenStatus = masterModel.CheckToken(token);
            Ret accessStatus = masterModel.CheckAceess(true);

            // The expired-token result wins first, then a denied access result, otherwise the save
            // result; the access check runs even when the token has expired.
            var res = tokenStatus.IstokenExpired == true ? tokenStatus : accessStatus.status ? model.Save(entity) : accessStatus;

            chatEntity = res.data;

            // Any non-null data is broadcast to every connected client under the event name
            // "ReceiveChat", with no per-recipient targeting here.
            if (chatEntity != null)
                await _hubContext.Clients.All.SendAsync("ReceiveChat", chatEntity);

            return this.Ok(new { status = res.status, IstokenExpired = tokenStatus.IstokenExpired.GetValueOrDefault(), message = res.message, data = res.data });
        }

        [HttpPost]
        [Route("GetChat")]
        public IActionResult GetChat(GetChat entity)
        {
            string token = this.Request.Headers["Authorization"];
            Ret tokenStatus = masterModel.CheckToken(token);
            Ret accessStatus = masterModel.CheckAceess(true);

            var res = tokenStatus.IstokenExpired == true ? tokenStatus : accessStatus.status ? model.GetChat(entity.SenderId, entity.ReceiverId) : accessStatus;
            return this.Ok(new { status = res.status, IstokenExpired = tokenStatus.IstokenExpired.GetValueOrDefault(), message = res.message, data = res.data });
        }


    }
}
