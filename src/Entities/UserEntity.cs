/*
 * Stores a user account keyed by UserId, with role, contact, date of birth, status, image and
 * credential fields.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class UserEntity 
    {
        [Key]
        public int UserId { get; set; }
        public string? UserName { get; set; }
        public string? Email { get; set; }
        public string? Password { get; set; }
        public string? Mobile { get; set; }
        public string? DOB { get; set; }
        public int RoleId { get; set; }
        /// <summary>
        /// A new object starts with AddedBy 0, Status "Active" and CreatedDate at local
        /// construction time, while UpdatedBy and UpdatedDate stay null until set.
        /// </summary>
        public int? AddedBy { get; set; } = 0;
        public string? Status { get; set; } = "Active";
        public DateTime? CreatedDate { get; set; } = DateTime.Now;
        public int? UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public string? TermsCondStatus { get; set; }
        /// <summary>
        /// CredStatus is an integer, while TermsCondStatus holds text.
        /// </summary>
        public int? CredStatus { get; set; }
        public string? Image { get; set; }
        public string? Gender { get; set; }
        public bool? IsPasswordChange { get; set; }
        /// <summary>
        /// UserCollection has no counterpart to this field.
        /// </summary>
        public string? alternateMobileNumber { get; set; }
    }
}
