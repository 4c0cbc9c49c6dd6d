/*
 * Keyless query shape: medicine id and name with a nullable quantity.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class AvailableMedicine
    {
        public int MedicineId { get; set; }
        public string MedicineName { get; set; }
        public int? Quantity { get; set; }
    }
}
