/*
 * Bundles a dynamic status and data payload with an optional message and token-expired flag.
 */
namespace DORNEVIO.Entities
{
    public class Ret
    {
        public dynamic status { get; set; }
        public bool? IstokenExpired { get; set; }
        public dynamic data { get; set; }
        public string? message { get; set; }
    }
}
