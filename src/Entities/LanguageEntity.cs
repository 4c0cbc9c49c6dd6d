/*
 * Language row: LanguageId key and name.
 */
using System.ComponentModel.DataAnnotations;

namespace DORNEVIO.Entities
{
    public class LanguageEntity
    {
        [Key]
        public int LanguageId { get; set; }
        public string LanguageName { get; set; }
    }
}
