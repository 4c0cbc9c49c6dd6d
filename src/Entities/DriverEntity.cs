/*
 * Driver row keyed by DriverId and linked to a user by UserId, with licence data, an optional
 * ambulance, AddedBy and dates.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class DriverEntity
    {
        [Key]
        public int DriverId { get; set; }
        public int UserId { get; set; }
        public string DrivingLicenceNumber { get; set; }
        /// <summary>
        /// ValidityDate is a string, so any expiry check has to parse it first.
        /// </summary>
        public string ValidityDate { get; set; }
        public string LiecenceType { get; set; }
        public int? AmbulanceId { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
