/*
 * Keyless procedure result where Status is the only column read; jsonString is [NotMapped], so EF
 * Core never fills it.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class PackageAppointment
    {
        [NotMapped]
        public object jsonString { get; set; }
        public string Status { get; set; }
    }
}
