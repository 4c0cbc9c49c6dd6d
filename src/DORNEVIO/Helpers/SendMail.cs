namespace DORNEVIO.Helpers
{
    public class SendMail
    {
        public void SendEmailWithTemplate(string to, string cc, string subject, string body, string bcc, string template)
        {
            throw new NotImplementedException("Mail comes with the messages-and-billing issue.");
        }

        public void SendEmailWithAttachment(string to, string cc, string subject, string body, string bcc, string attachmentPath)
        {
            throw new NotImplementedException("Mail comes with the messages-and-billing issue.");
        }
    }
}
