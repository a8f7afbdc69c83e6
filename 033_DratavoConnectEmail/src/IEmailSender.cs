/*
 * Contract for sending a batch of messages with one set of SMTP settings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.Connect.Email.DataStructures;

namespace Dratavo.Connect.Email;

public interface IEmailSender
{
    Task SendAsync(IEnumerable<EmailMessage> emailMessages, SmtpEmailConfig smtpEmailConfig);
}
