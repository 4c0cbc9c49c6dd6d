/*
 * Keyless request shape that binds an uploaded file through IFormFile, with its appointment id and
 * description.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class EndorsementFileForm
    {
        public int Id { get; set; }
        public int AppointmentId { get; set; }
        public string Description { get; set; }
        public IFormFile UploadFile { get; set; }
    }
}
