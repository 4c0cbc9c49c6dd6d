/*
 * Stores one address for a patient id that may be null, with its type, locality fields, national
 * address and coordinates.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class PatientAddressEntity
    {
        [Key]
        public int PatientAddressId { get; set; }
        public int? PatientId { get; set; }
        /// <summary>
        /// Every text field starts as an empty string rather than null.
        /// </summary>
        public string AddressType { get; set; } = "";
        public string City { get; set; } = "";
        public string Cluster { get; set; } = "";
        public string NeighbourhoodDistrict { get; set; } = "";
        public string PinCode { get; set; } = "";
        public string NationalAddress { get; set; } = "";
        public string Address { get; set; } = "";
        /// <summary>
        /// Lat and Lng are strings, so nothing here checks their format or range.
        /// </summary>
        public string Lat { get; set; } = "";
        public string Lng { get; set; } = "";
    }
}
