/*
 * Offer row: OfferId key, an image string and AddedBy.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class OfferEntity
    {
        [Key]
        public int OfferId { get; set; }
        public string Image { get; set; }
        public int? AddedBy { get; set; }
    }
}
