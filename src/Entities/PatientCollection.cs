/*
 * Groups a user id and an optional key string with a PatientEntity object.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class PatientCollection
    {
        public int UserId { get; set; }
        public string? Key { get; set; }
        public PatientEntity PatientDetails { get; set; }
    }
}
