/*
 * Describes a service with charge, VAT and total amounts, its portfolio, display order, image and
 * a ZohoServiceId string. Its fields match PackageServiceEntity, except that it carries
 * ZohoServiceId where that class has the PackageServices list.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class ServiceEntity
    {
        [Key]
        public int ServiceId { get; set; }
        public string? ServiceName { get; set; }
        public string? Description { get; set; }
        public string? ServiceTime { get; set; }
        public string? ArabicServiceName { get; set; }
        /// <summary>
        /// The three amounts are stored independently, and nothing here computes Total.
        /// </summary>
        public decimal? Charge { get; set; }
        public decimal? VAT { get; set; }
        public decimal? Total { get; set; }
        public int? PortfolioId { get; set; }
        public int? AddedBy { get; set; }
        public int? OrderBy { get; set; }
        public string? Image { get; set; }
        public string? ZohoServiceId { get; set; }
        public int? IsPackage { get; set; }
        /// <summary>
        /// Both timestamps take the local time when the object is constructed.
        /// </summary>
        public DateTime? CreatedDate { get; set; } = DateTime.Now;
        public DateTime? UpdatedDate { get; set; } = DateTime.Now;
    }
}
