/*
 * Declares a SignalR hub with no members of its own beyond what Hub provides.
 */
using DORNEVIO.Entities;
using DORNEVIO.Models;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Helpers
{
    public class ChatHub : Hub
    {

    }
}
