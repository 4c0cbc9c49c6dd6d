/*
 * Request shape with an optional id, a from/to range and a single date, all dates as strings.
 */
namespace DORNEVIO.Entities
{
    public class DateWise
    {
        public int? Id { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public string Date { get; set; }
    }
}
