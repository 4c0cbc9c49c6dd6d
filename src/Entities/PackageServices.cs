/*
 * Links a package id to a service id, keeping the visit day and the teleconsultation value as free
 * text.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class PackageServices
    {
        [Key]
        public int id { get; set; }
        public int PackageId { get; set; }
        public int ServiceId { get; set; }
        public string? VisitDay { get; set; }
        public string? TeleConsultation { get; set; }
    }
}
