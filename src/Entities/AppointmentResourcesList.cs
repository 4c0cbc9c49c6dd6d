/*
 * Keyless wrapper carrying one clinician id for resource lists.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class AppointmentResourcesList
    {
        public int ClinicianId { get; set; }
    }
}
