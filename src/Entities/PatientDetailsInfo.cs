/*
 * Keyless read shape that joins user fields with the patient details columns from PatientId
 * through InsuranceCompany. It covers id, name, email, mobiles, birth date, gender, status and
 * image, so one row describes a patient in full. Being keyless, EF Core returns it from queries
 * without change tracking and cannot save it. Unlike PatientDetails, it has no key and no audit
 * fields.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class PatientDetailsInfo
    {
        /// <summary>
        /// UserId is a non-null int while PatientId and FamilyHeadId are nullable, so a row can
        /// carry a user with no patient link.
        /// </summary>
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string alternateMobileNumber { get; set; }
        /// <summary>
        /// DOB is a string, as in PatientEntity and RegisterPatientEntity, so its format follows
        /// the source.
        /// </summary>
        public string DOB { get; set; }
        public string Gender { get; set; }
        public string Status { get; set; }
        public string Image { get; set; }
        public int? PatientId { get; set; }
        public int? FamilyHeadId { get; set; }
        public string NationalId { get; set; }
        public string PatientMRN { get; set; }
        public string ZohoReferenceId { get; set; }
        public string SSN { get; set; }
        public string MaritalStatus { get; set; }
        public string AddressType { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string MotherName { get; set; }
        public string EmergencyContact { get; set; }
        public string EmergencyPhone { get; set; }
        public string HomePhone { get; set; }
        public string WorkPhone { get; set; }
        public string MobilePhone { get; set; }
        public string ContactEmail { get; set; }
        public string NationalAddress { get; set; }
        public string Cluster { get; set; }
        public string NeighbourhodDistric { get; set; }
        public string PHC { get; set; }
        public string UniqueFamilyIdentifier { get; set; }
        public string EmployeementStatus { get; set; }
        public string Elgibility { get; set; }
        public string HealthInsurance { get; set; }
        public string LanguageKnown { get; set; }
        public string Profession { get; set; }
        public string EducationStatus { get; set; }
        public string Height { get; set; }
        public string Weight { get; set; }
        public string LevelOfActivity { get; set; }
        public string EmpType { get; set; }
        public string HealthInfo { get; set; }
        public string InsuranceCompany { get; set; }
    }
}
