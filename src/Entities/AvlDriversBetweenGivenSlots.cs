/*
 * Keyless driver row, with licence details, status and an optional ambulance id, shared by both
 * hth_GetAvlDriversBetweenGivenSlots result sets in the DbContext.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class AvlDriversBetweenGivenSlots
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string Mobile { get; set; }
        public string DrivingLicenceNumber { get; set; }
        public string LiecenceType { get; set; }
        public string ValidityDate { get; set; }
        public string Status { get; set; }
        public int? AmbulanceId { get; set; }
    }
}
