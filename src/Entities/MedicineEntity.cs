/*
 * Medicine row keyed by MedicineId, with optional category and manufacturer ids, quantity, status
 * and audit fields.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class MedicineEntity
    {
        [Key]
        public int MedicineId { get; set; }
        public string MedicineName { get; set; }
        public int? MedicineCategoryId { get; set; }
        public int? ManufacturerId { get; set; }
        /// <summary>
        /// Quantity is nullable, so null and a stock of zero are different values.
        /// </summary>
        public int? Quantity { get; set; }
        public string Status { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
