/*
 * Assembles a MimeKit MimeMessage step by step. Sender and recipients go straight onto the
 * message, while bodies and attachments collect in a BodyBuilder until GetMailMessage turns them
 * into the message body. Recipients are trimmed and checked with Utilities.IsValidEmailAddress,
 * and a blank subject is rejected. Errors are logged and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using MimeKit;

using Serilog;

namespace Dratavo.Connect.Email;

public class EmailBuilder
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly MimeMessage mailMessage;
    private readonly BodyBuilder bodyBuilder;

    public EmailBuilder()
    {
        bodyBuilder = new BodyBuilder();
        mailMessage = new MimeMessage();
    }

    public void AddSender(string senderAddress, string senderDisplayName = null)
    {
        // With no display name, the address itself is used as the display name.
        mailMessage.From.Add(new MailboxAddress(senderDisplayName ?? senderAddress, senderAddress));
    }

    public void AddRecipients(IEnumerable<string> recipients)
    {
        // Select is lazy, so each address is created and validated only when AddRange enumerates
        // it; a null sequence throws at this call.
        var destinationEmailAddresses = recipients.Select(recipient => CreateMailAddress(recipient));
        mailMessage.To.AddRange(destinationEmailAddresses);
    }

    public void SetSubject(string subject)
    {
        if (string.IsNullOrWhiteSpace(subject))
        {
            const string message = "Given subject is null or empty string or whitespace.";
            Log.Error(message);
            throw new ArgumentNullException(nameof(subject), message);
        }
        mailMessage.Subject = subject;
    }

    public void SetTextBody(string textBody)
    {
        // Null is replaced by an empty string rather than rejected, unlike the subject.
        bodyBuilder.TextBody = textBody ?? string.Empty;
    }

    public void SetHtmlBody(string htmlBody)
    {
        // Null or empty HTML leaves any earlier HTML body in place, so the message may be text
        // only.
        if (!string.IsNullOrEmpty(htmlBody))
        {
            bodyBuilder.HtmlBody = htmlBody;
        }
    }

    public void AddAttachment(string fileName, Stream fileStream)
    {
        try
        {
            // Path.GetFileName keeps only the last path segment, so an attachment passed as
            // C:\tmp\a\report.pdf is named report.pdf in the message.
            var attachment = new MimePart
            {
                Content = new MimeContent(fileStream),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = Path.GetFileName(fileName)
            };
            bodyBuilder.Attachments.Add(attachment);
        }
        catch (FileNotFoundException error)
        {
            Log.Error(error, "{FileName} not exist.", fileName);
            throw;
        }
        catch (Exception error)
        {
            Log.Error(error, "Exception caught in adding attachment: {FileName}", fileName);
            throw;
        }
    }

    public MimeMessage GetMailMessage()
    {
        // Builds the body from everything collected so far and returns the same MimeMessage
        // instance on every call.
        mailMessage.Body = bodyBuilder.ToMessageBody();
        return mailMessage;
    }

    private MailboxAddress CreateMailAddress(string address, string displayName = null)
    {
        try
        {
            if (address == null)
            {
                throw new ArgumentException("Exception caught when create mail address for NULL.");
            }

            address = address.Trim();
            if (!Utilities.IsValidEmailAddress(address))
            {
                throw new ArgumentException($"Exception caught when create mail address for {address}.");
            }
            return new MailboxAddress(displayName ?? address, address);
        }
        catch (Exception error)
        {
            // Both ArgumentExceptions above land here and are logged, then rethrown unchanged.
            Log.Error(error, "Exception caught when creating mail address for {Address}.", address);
            throw;
        }
    }
}
