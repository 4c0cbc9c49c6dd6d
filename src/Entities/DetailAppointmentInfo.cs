/*
 * Keyless, wide shape for one appointment's details. In a single row it flattens booking, payment,
 * vitals, allergy, notes, prescription, medicine and referral data with the patient, physician,
 * hospital, organization, service and speciality names.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class DetailAppointmentInfo
    {
        /// <summary>
        /// Non-nullable, so the result must have a value here or the row fails to load; every other
        /// numeric id is nullable.
        /// </summary>
        public int AppointmentId { get; set; }
        public string AppointmentName { get; set; }
        public string Status { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int? PatientId { get; set; }
        public int? PhysicianId { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? HospitalId { get; set; }
        public decimal? AppointmentCost { get; set; }
        public string TeleConsultation { get; set; }
        public string? Comments { get; set; }
        public string PaymentType { get; set; }
        public string PaymentStatus { get; set; }
        public int? AppointmentReferralId { get; set; }
        public int? SpecialityId { get; set; }
        public int? RecurringAppId { get; set; }
        public int? ServiceId { get; set; }
        public string ConcentForm { get; set; }
        public string Allergy { get; set; }
        public string Reaction { get; set; }
        public string BP { get; set; }
        public string Weight { get; set; }
        public string Temperature { get; set; }
        public string Respiratory { get; set; }
        public string Pulse { get; set; }
        /// <summary>
        /// Like AppointmentVitalsEntity, only BPValue and BMI are integers and the other vitals are
        /// text.
        /// </summary>
        public int? BPValue { get; set; }
        public int? BMI { get; set; }
        public string Height { get; set; }
        public string Description { get; set; }
        public string PatientEducationFile { get; set; }
        public string ClinicalPhotograph { get; set; }
        public string PatientName { get; set; }
        public string PhysicianName { get; set; }
        public string HospitalName { get; set; }
        public string OrganizationName { get; set; }
        public string ServiceName { get; set; }
        public string SpecialityName { get; set; }
        public string Prescription { get; set; }
        public string FollowUpdate { get; set; }
        public string DoctorNotes { get; set; }
        /// <summary>
        /// One medicine id, name and used quantity per row, so a single row describes at most one
        /// medicine.
        /// </summary>
        public int? MedicineId { get; set; }
        public string MedicineName { get; set; }
        public int? UsedQty { get; set; }
        public int? RefPhysicianId { get; set; }
        public string ReferralPhysicianName { get; set; }
        /// <summary>
        /// The money fields are decimal?, so a NULL from the query arrives as null rather than
        /// zero, and any sum must handle null explicitly.
        /// </summary>
        public decimal? PaidAmount { get; set; }
        public decimal? AdditionalCharges { get; set; }
        public string AdditionalChargesReason { get; set; }
    }
}
