/*
 * Pairs an optional tag id with its tag name, both strings.
 */
namespace DORNEVIO.Entities
{
    public class Tags
    {
        public string? tagid { get; set; }
        public string? tag_name { get; set; }
    }
}
