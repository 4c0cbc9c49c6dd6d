/*
 * Describes a portfolio with English and Arabic names, image, description and sort order; unlike
 * the service entities, its dates have no defaults and stay null until set.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class PortfolioEntity
    {
        [Key]
        public int PortfolioId { get; set; }
        public string? PortfolioName { get; set; }
        public int? AddedBy { get; set; }
        public string? Image { get; set; }
        public string? Description { get; set; }
        public int? OrderBy { get; set; }
        public string? ArabicPortfolioName { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
