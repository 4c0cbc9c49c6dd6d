/*
 * Stores a per-appointment education entry with a description, a file name and the adding user.
 * PatientEducationForm carries the id, appointment and description as form input and holds the
 * upload itself as an IFormFile; it is marked keyless for EF Core.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    public class PatientEducationEntity
    {
        [Key]
        public int Id { get; set; }
        public int AppointmentId { get; set; }
        public string? Description { get; set; }
        public string? FileName { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? CreatedDate { get; set; } = DateTime.Now;
    }


    [Keyless]
    public class PatientEducationForm
    {
        public int Id { get; set; }
        public int AppointmentId { get; set; }
        public string? Description { get; set; }
        public IFormFile UploadFile { get; set; }
    }
}
