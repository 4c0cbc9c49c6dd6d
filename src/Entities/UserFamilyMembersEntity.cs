/*
 * Links a family head to a member user by id, with relation text and audit fields; CreatedDate
 * defaults to construction time, while UpdatedDate and UpdatedBy start null.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class UserFamilyMembersEntity
    {
        [Key]
        public int Id { get; set; }
        public int FamilyHeadId { get; set; }
        public int? MemberId { get; set; }
        public string? Relation { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? CreatedDate { get; set; } = DateTime.Now;
        public DateTime? UpdatedDate { get; set; }
        public int? UpdatedBy { get; set; }
    }
}
