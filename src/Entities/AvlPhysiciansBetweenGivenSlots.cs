/*
 * Keyless user row shared by both hth_GetAvlPhysiciansBetweenGivenSlots result sets in the
 * DbContext. UserId and RoleId are non-nullable, so every returned row must carry them; the other
 * ids and flags are nullable or text.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class AvlPhysiciansBetweenGivenSlots
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string DOB { get; set; }
        public int RoleId { get; set; }
        public int? AddedBy { get; set; }
        public string Status { get; set; }
        public string TermsCondStatus { get; set; }
        public int? CredStatus { get; set; }
        public string Image { get; set; }
        public string Gender { get; set; }
        public bool? IsPasswordChange { get; set; }
    }
}
