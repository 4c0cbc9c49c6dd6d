/*
 * Key/value rows; CommonLogic.getConfigValues copies each one onto the ConfigKeyInfo property
 * named by ConfigKey.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class Configs
    {
        public string ConfigKey { get; set; }
        public string ConfigValue { get; set; }
    }
}
