/*
 * Favourite medicine row: Id key, MedicineId, AddedBy and creation date.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class FavouriteMedicineEntity
    {
        [Key]
        public int Id { get; set; }
        public int MedicineId { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
    }
}
