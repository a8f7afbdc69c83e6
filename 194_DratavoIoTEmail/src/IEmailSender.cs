/*
 * Sends a batch of messages using one SMTP configuration; EmailSender implements it with a single
 * connection per call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.Email.DataStructures;

namespace Dratavo.IoT.Email
{
    public interface IEmailSender
    {
        Task SendAsync(IEnumerable<EmailMessage> emailMessages, SmtpEmailConfig smtpEmailConfig);
    }
}
