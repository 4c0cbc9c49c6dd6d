/*
 * Holds MedicineIds as a single string value.
 */
namespace DORNEVIO.Entities
{
    public class FavouriteMedicineInfo
    {
        public string MedicineIds { get; set; }
    }
}
