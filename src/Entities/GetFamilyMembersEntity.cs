/*
 * Describes a family member record flattened with names, contact details and status of the member,
 * the family head and whoever added it, keyed on Id through the [Key] attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class GetFamilyMembersEntity
    {
        [Key]
        public int Id { get; set; }
        public int FamilyHeadId { get; set; }
        public string? Relation { get; set; }
        public int? AddedBy { get; set; }
        /// <summary>
        /// Set to local time when the object is constructed, unless loaded or supplied data
        /// overwrites it.
        /// </summary>
        public DateTime? CreatedDate { get; set; } = DateTime.Now;
        public DateTime? UpdatedDate { get; set; }
        public int UserId { get; set; }
        public string? UserName { get; set; }
        public string? AddedByName { get; set; }
        public string? FamilyHeadName { get; set; }
        public string? Email { get; set; }
        public string? Gender { get; set; }
        public string? Mobile { get; set; }
        /// <summary>
        /// Date of birth is a string, so nothing here parses or validates it as a date.
        /// </summary>
        public string? DOB { get; set; }
        public string? NationalId { get; set; }
        public string? Status { get; set; }
    }
}
