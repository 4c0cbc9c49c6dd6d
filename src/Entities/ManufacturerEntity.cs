/*
 * Manufacturer row keyed by ManufacturerId, with name, address, mobile, details, status, AddedBy
 * and update date.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class ManufacturerEntity
    {
        [Key]
        public int ManufacturerId { get; set; }
        public string ManufacturerName { get; set; }
        public string Address { get; set; }
        public string Mobile { get; set; }
        public string Details { get; set; }
        public string Status { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
