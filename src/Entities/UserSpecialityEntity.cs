/*
 * Links a user id to a speciality id, with its own Id.
 */
namespace DORNEVIO.Entities
{
    public class UserSpecialityEntity
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int SpecialityId { get; set; }
    }
}
