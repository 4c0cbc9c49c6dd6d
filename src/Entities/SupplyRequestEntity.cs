/*
 * Records a request for a quantity of an item code; Status starts as "Pending", and the approver
 * fields stay null until set.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class SupplyRequestEntity
    {
        [Key]
        public int SupplyRequestId { get; set; }
        public string? ItemCode { get; set; }
        public string? Description { get; set; }
        public int Quantity { get; set; }
        public int? AddedBy { get; set; }
        public string? Status { get; set; } = "Pending";
        public int? ApprovedBy { get; set; }
        public DateTime? ApprovedDate { get; set; }
        /// <summary>
        /// Non-nullable and set to local time at construction.
        /// </summary>
        public DateTime CreatedDate { get; set; } = DateTime.Now;
    }
}
