/*
 * User and role ids that MasterModel.CheckToken reads from a token.
 */
global using JWT = DORNEVIO.Helpers.JWT;

namespace DORNEVIO.Helpers.JWT
{
    public class JwtStatus
    {
        public int UserId { get; set; }
        public int RoleId { get; set; }
    }
}
