/*
 * Body of UserController.RegisterPatient, which runs without a token: user id, name, email,
 * mobile, birth date, password, national id and role id.
 */
namespace DORNEVIO.Entities
{
    public class RegisterPatientEntity
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string DOB { get; set; }
        public string Password { get; set; }
        public string NationalId { get; set; }
        public int RoleId { get; set; }
    }
}
