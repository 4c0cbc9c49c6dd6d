/*
 * Carries an id together with an uploaded image file.
 */
namespace DORNEVIO.Entities
{
    public class ProfilePhoto
    {
        public int Id { get; set; }
        public IFormFile Image { get; set; }
    }
}
