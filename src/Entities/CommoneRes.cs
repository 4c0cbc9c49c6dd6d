/*
 * Keyless status and message pair read back from a query.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class CommoneRes
    {
        public string Status { get; set; }
        public string Message { get; set; }
    }
}
