/*
 * Keyless query shape of a lab test: id, name and optional cost.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class LabTestDropDown
    {
        public int LabTestId { get; set; }
        public string LabTestName { get; set; }
        public decimal? Cost { get; set; }
    }
}
