/*
 * Keyless row of appointment counts from a dashboard result; TotalAppointments is non-nullable and
 * must come back non-null, while the other counts may be NULL.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class AppointmentDashboard
    {
        public Int32 TotalAppointments { get; set; }
        public int? TotalPatients { get; set; }
        public int? Confirmed { get; set; }
        public int? Completed { get; set; }
        public int? WaitList { get; set; }
        public int? Cancelled { get; set; }
    }
}
