/*
 * Carries one uploaded document file.
 */
namespace DORNEVIO.Entities
{
    public class WhatsappDocs
    {
        public IFormFile Document { get; set; }
    }
}
