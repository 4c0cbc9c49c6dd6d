/*
 * Medicine category row keyed by MedicineCategoryId, with name, status, AddedBy and update date.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class MedicineCategoryEntity
    {
        [Key]
        public int MedicineCategoryId { get; set; }
        public string CategoryName { get; set; }
        public string Status { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
