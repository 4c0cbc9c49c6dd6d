/*
 * Keyless row shape for a medicine joined with its category and manufacturer names; EF Core reads
 * it from queries but cannot save it.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class AllMedicine
    {
        public int MedicineId { get; set; }
        public string MedicineName { get; set; }
        public int? MedicineCategoryId { get; set; }
        public string CategoryName { get; set; }
        public int? ManufacturerId { get; set; }
        public string ManufacturerName { get; set; }
        public string Status { get; set; }
    }
}
