/*
 * Request body holding a single plain-text string.
 */
namespace DORNEVIO.Entities
{
    public class TranslateEntity
    {
        public string PlainText { get; set; }
    }
}
