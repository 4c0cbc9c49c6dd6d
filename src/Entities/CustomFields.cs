/*
 * Pairs a custom field id with its value, both kept as strings.
 */
namespace DORNEVIO.Entities
{
    public class CustomFields
    {
        public string customfield_id { get; set; }
        public string value { get; set; }
    }
}
