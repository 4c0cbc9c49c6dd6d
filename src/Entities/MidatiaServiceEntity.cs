/*
 * Keyless shape with lower-case property names for a contact's name, mobile, email, service and
 * building number.
 */
using Microsoft.EntityFrameworkCore;

namespace DORNEVIO.Entities
{
    [Keyless]
    public class MidatiaServiceEntity
    {
        public string fullname { get; set; }
        public string mobile { get; set; }
        public string email { get; set; }
        public string service { get; set; }
        public string buildingno { get; set; }
    }
}
