/*
 * Holds an insurance contract tied to a company id, with an optional name and a validity window in
 * which either end may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class InsuranceContractEntity
    {
        [Key]
        public int InsuranceContractId { get; set; }
        public int InsuranceCompanyId { get; set; }
        public string? ContractName { get; set; }
        public DateTime? ContractEffectiveStartDate { get; set; }
        public DateTime? ContractEffectiveEndDate { get; set; }
    }
}
