/*
 * Assembles a MimeKit message step by step. Sender, recipients and subject go straight onto the
 * MimeMessage, while text, HTML and attachments collect in a BodyBuilder that becomes the message
 * body only when GetMailMessage is called. EmailSender creates one instance per message.
 * Validation failures are logged and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MimeKit;
using Serilog;

namespace Dratavo.IoT.Email
{
    public class EmailBuilder
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);
        private readonly MimeMessage mailMessage;
        private readonly BodyBuilder bodyBuilder;

        public EmailBuilder()
        {
            bodyBuilder = new BodyBuilder();
            mailMessage = new MimeMessage();
        }

        public void AddSender(string senderAddress, string? senderDisplayName = null)
        {
            // Without a display name, the address itself is shown as the name.
            mailMessage.From.Add(new MailboxAddress(senderDisplayName ?? senderAddress, senderAddress));
        }

        public void AddRecipients(IEnumerable<string> recipients)
        {
            // Select is lazy, so CreateMailAddress runs, and any validation error surfaces, only
            // when AddRange enumerates the sequence.
            var mailAddresses = recipients.Select(recipient => CreateMailAddress(recipient));
            mailMessage.To.AddRange(mailAddresses);
        }

        public void SetSubject(string subject)
        {
            // Whitespace-only subjects are rejected too, though the exception type is
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(subject))
            {
                var errMsg = "Given subject is null or empty string or whitespace.";
                Log.Error(errMsg);
                throw new ArgumentNullException(nameof(subject), errMsg);
            }
            mailMessage.Subject = subject;
        }

        public void SetTextBody(string textBody)
        {
            bodyBuilder.TextBody = textBody ?? string.Empty;
        }

        public void SetHtmlBody(string htmlBody)
        {
            // A null or empty HTML body leaves any earlier HTML value in place; if none was set,
            // the message has no HTML part.
            if (!string.IsNullOrEmpty(htmlBody))
            {
                bodyBuilder.HtmlBody = htmlBody;
            }
        }

        public void AddAttachment(string fileName, Stream fileStream)
        {
            try
            {
                // The stream is wrapped, not copied, so it must stay open until the message is
                // sent. Only the file-name part of the given name is used, so a path ending in
                // report.pdf gives report.pdf.
                var attachment = new MimePart
                {
                    Content = new MimeContent(fileStream, ContentEncoding.Default),
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                    ContentTransferEncoding = ContentEncoding.Base64,
                    FileName = Path.GetFileName(fileName)
                };

                bodyBuilder.Attachments.Add(attachment);
            }
            catch (FileNotFoundException ex)
            {
                Log.Error(ex, "{FileName} not exist.", fileName);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception caught in adding attachment: {FileName}", fileName);
                throw;
            }
        }

        public MimeMessage GetMailMessage()
        {
            // The body is rebuilt from the current BodyBuilder on every call, so later changes to
            // text, HTML or attachments need another call.
            mailMessage.Body = bodyBuilder.ToMessageBody();
            return mailMessage;
        }

        private MailboxAddress CreateMailAddress(string address, string? displayName = null)
        {
            try
            {
                if (address == null) throw new ArgumentException("Exception caught when create mail address for NULL.");
                address = address.Trim();
                if (!Utilities.IsValidEmailAddress(address))
                    throw new ArgumentException("Exception caught when create mail address for " + address + ".");
                return new MailboxAddress(displayName ?? address, address);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception caught when creating mail address for {Address}.", address);
                throw;
            }
        }
    }
}
