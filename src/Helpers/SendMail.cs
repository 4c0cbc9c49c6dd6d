/*
 * Builds an HTML MailMessage from the recipient strings and sends it synchronously through an
 * SmtpClient. The client's host, port, SSL flag and credentials, and the sender address, come from
 * configuration. Both public methods share NewMessage and Send, and the attachment variant only
 * adds a file in between.
 */
using System.Net;
using System.Net.Mail;

namespace DORNEVIO.Helpers
{
    // sends over SMTP with the settings of section "Mail"; the bodies are HTML
    public class SendMail
    {
        public void SendEmailWithTemplate(string to, string cc, string subject, string body, string bcc, string template)
        {
            using MailMessage message = NewMessage(to, cc, subject, body, bcc);
            Send(message);
        }

        public void SendEmailWithAttachment(string to, string cc, string subject, string body, string bcc, string attachmentPath)
        {
            using MailMessage message = NewMessage(to, cc, subject, body, bcc);
            // The attachment is disposed with the message when the using block ends, after Send
            // has returned.
            message.Attachments.Add(new Attachment(attachmentPath));
            Send(message);
        }

        private static MailMessage NewMessage(string to, string cc, string subject, string body, string bcc)
        {
            var message = new MailMessage { Subject = subject, Body = body, IsBodyHtml = true };
            message.To.Add(to);
            // A null or empty cc or bcc is skipped, so callers pass "" to send to the To address
            // alone.
            if (!string.IsNullOrEmpty(cc))
                message.CC.Add(cc);
            if (!string.IsNullOrEmpty(bcc))
                message.Bcc.Add(bcc);
            return message;
        }

        private static void Send(MailMessage message)
        {
            IConfigurationSection mail = CommonLogic.GetConfiguration().GetSection("Mail");
            message.From = new MailAddress(mail["Sender"]);
            // Port and EnableSsl go through int.Parse and bool.Parse, so a missing or malformed
            // value throws before any connection is made.
            using var client = new SmtpClient(mail["Host"], int.Parse(mail["Port"]))
            {
                EnableSsl = bool.Parse(mail["EnableSsl"]),
                Credentials = new NetworkCredential(mail["UserName"], mail["Password"])
            };
            client.Send(message);
        }
    }
}
