/*
 * Carries a flat patient profile of nullable fields covering account data, address, family and
 * employment details, body measures and insurance. The [Keyless] attribute makes it a keyless
 * entity type in Entity Framework Core, so EF Core can fill it from queries but never tracks it
 * for inserts or updates.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class PatientDetailById
    {
        public int? UserId { get; set; }
        public string? PatientName { get; set; }
        public string? Email { get; set; }
        public string? Mobile { get; set; }
        public string? DOB { get; set; }
        public string? Status { get; set; }
        public int? OrganizationId { get; set; }
        public int? HospitalId { get; set; }
        public string? TermsCondStatus { get; set; }
        /// <summary>
        /// CredStatus is an integer, while TermsCondStatus and Status hold text.
        /// </summary>
        public int? CredStatus { get; set; }
        public string? Image { get; set; }
        public string? Gender { get; set; }
        public string? MaritalStatus { get; set; }
        public string? City { get; set; }
        public string? MobilePhone { get; set; }
        public string? NationalAddress { get; set; }
        public string? Cluster { get; set; }
        /// <summary>
        /// With default EF Core conventions, each property fills only from a result column with
        /// exactly the same name, spelling included.
        /// </summary>
        public string? NeighbourhodDistric { get; set; }
        public string? PHC { get; set; }
        public string? UniqueFamilyIdentifier { get; set; }
        public string? EmployeementStatus { get; set; }
        public string? Elgibility { get; set; }
        public string? LanguageKnown { get; set; }
        public string? Profession { get; set; }
        public string? EducationStatus { get; set; }
        /// <summary>
        /// Height and Weight are strings here, so any arithmetic on them needs parsing first.
        /// </summary>
        public string? Height { get; set; }
        public string? Weight { get; set; }
        public string? LevelOfActivity { get; set; }
        public string? EmpType { get; set; }
        public string? HealthInsurance { get; set; }
        public string? NationalId { get; set; }
        public string? HealthInfo { get; set; }
        public string? InsuranceCompany { get; set; }
    }
}
