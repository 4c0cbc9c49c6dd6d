/*
 * Lab test row keyed by LabTestId and belonging to a lab by LabId, with cost, sample, value range
 * and comments.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class LabTestEntity
    {
        [Key]
        public int LabTestId { get; set; }
        public string LabTestName { get; set; }
        public decimal? Cost { get; set; }
        public string SampleRequired { get; set; }
        /// <summary>
        /// The range bounds are strings, so comparing a result with them needs parsing first.
        /// </summary>
        public string MinValueRange { get; set; }
        public string MaxValueRange { get; set; }
        public string Comments { get; set; }
        public int LabId { get; set; }
        public string Status { get; set; }
        public int? AddedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
