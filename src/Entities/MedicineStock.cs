/*
 * Keyless stock view: medicine id and name, category and manufacturer names, and an optional
 * quantity.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class MedicineStock
    {
        public int MedicineId { get; set; }
        public string MedicineName { get; set; }
        public string CategoryName { get; set; }
        public string ManufacturerName { get; set; }
        public int? Quantity { get; set; }
    }
}
