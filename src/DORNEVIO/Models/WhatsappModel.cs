namespace DORNEVIO.Models
{
    public class WhatsappModel
    {
        public static void SendToWhatsapp(string mobile, string message)
        {
            throw new NotImplementedException("WhatsApp messages come with the messages-and-billing issue.");
        }
    }
}
