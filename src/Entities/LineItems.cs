/*
 * Describes one line of an itemized record with its order, item id, rate, name and texts; rate is
 * a double while quantity and discount are strings.
 */
namespace DORNEVIO.Entities
{
    public class LineItems
    {
        public int item_order { get; set; }
        public string? item_id { get; set; }
        public double rate { get; set; }
        public string? name { get; set; }
        public string? description { get; set; }
        public string? quantity { get; set; }
        public string? discount { get; set; }
        public string? tax_id { get; set; }
        public string? project_id { get; set; }
        /// <summary>
        /// Typed as object, so any shape can be assigned and nothing here checks its structure.
        /// </summary>
        public Object? tags { get; set; }
        public string? account_id { get; set; }
        public Object? item_custom_fields { get; set; }
        public string? unit { get; set; }
    }
}
