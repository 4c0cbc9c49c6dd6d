/*
 * Two audit log shapes: a table row holding a message, the acting user and a timestamp, and a
 * keyless procedure result that adds patient, driver and clinician names.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class AuditLogEntity
    {
        [Key]
        public int? AuditLogId { get; set; }
        public string Log { get; set; }
        public string ActionBy { get; set; }
        public DateTime? CreatedDate { get; set; }
    }

    [Keyless]
    public class AuditLogInfo
    {
        public int? AuditLogId { get; set; }
        public string Log { get; set; }
        /// <summary>
        /// Numeric here but text in the table type, so a value passing between the two needs
        /// conversion.
        /// </summary>
        public int? ActionBy { get; set; }
        public int? PatientId { get; set; }
        public string PatientName { get; set; }
        public int? DriverId { get; set; }
        public string DriverName { get; set; }
        public string ClinicianNames { get; set; }
        public string PreferredGender { get; set; }
        public DateTime? CreatedDate { get; set; }
    }
}
