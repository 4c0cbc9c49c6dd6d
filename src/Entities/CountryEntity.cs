/*
 * Country row: CountryId as primary key, plus a name.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class CountryEntity
    {
        [Key]
        public int CountryId { get; set; }
        public string CountryName { get; set; }
    }
}
