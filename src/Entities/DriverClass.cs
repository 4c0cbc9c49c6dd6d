/*
 * Driver shape with no key: user id, name, mobile, licence number, validity, licence type and an
 * optional ambulance id.
 */
namespace DORNEVIO.Entities
{
    public class DriverClass
    {
        public int UserId { get; set; }
        public string DriverName { get; set; }
        public string Mobile { get; set; }
        public string DrivingLicenceNumber { get; set; }
        public string ValidityDate { get; set; }
        public string LiecenceType { get; set; }
        public int? AmbulanceId { get; set; }
    }
}
