/*
 * Contact data with salutation, names, email, phone, a primary-contact flag and a communication
 * preference, named in lower case with underscores.
 */
namespace DORNEVIO.Entities
{
    public class ContactPerson
    {
        public string salutation { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public bool is_primary_contact { get; set; }
        public CommunicationPreference communication_preference { get; set; }
    }
}
