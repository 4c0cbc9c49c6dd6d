/*
 * Body of UserController.UpdateUserProfile: user id with name, birth date and gender.
 */
namespace DORNEVIO.Entities
{
    public class UserProfileEntity
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string DOB { get; set; }
        public string Gender { get; set; }
    }
}
