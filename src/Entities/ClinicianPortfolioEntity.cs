/*
 * Links an optional user id to a portfolio id, as a row with its own integer key.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class ClinicianPortfolioEntity
    {
        [Key]
        public int Id {  get; set; }
        public int? UserId { get; set; }
        public int PortfolioId { get; set; }
    }
}
