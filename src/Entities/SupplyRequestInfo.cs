/*
 * Wraps a list of supply requests in a type marked keyless for EF Core.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class SupplyRequestInfo
    {
        public List<SupplyRequestEntity> supplyRequestEntities { get; set; }
    }
}
