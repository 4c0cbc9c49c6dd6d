/*
 * Pairs a user id with its terms status text in a keyless EF Core shape.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class TermsConditionStatus
    {
        public int UserId { get; set; }
        public string? TermsCondStatus { get; set; }
    }
}
