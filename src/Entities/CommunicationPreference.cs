/*
 * Holds two on/off flags for email and WhatsApp messaging, both false unless set.
 */
namespace DORNEVIO.Entities
{
    public class CommunicationPreference
    {
        public bool is_email_enabled { get; set; }
        public bool is_whatsapp_enabled { get; set; }
    }
}
