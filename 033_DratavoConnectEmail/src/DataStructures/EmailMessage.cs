/*
 * Carries one outgoing email as plain data: sender, recipients, subject, text and HTML bodies, and
 * attachments either as file paths or as named in-memory streams. EmailMessageBuilder fills it,
 * and EmailSender turns each instance into a MIME message and sends it.
 */
using System.Collections.Generic;
using System.IO;

namespace Dratavo.Connect.Email.DataStructures;

public class EmailMessage
{
    public EmailMessage()
    {
    }

    /// <summary>
    /// The body argument is stored as TextBody.
    /// </summary>
    public EmailMessage(string[] recipients, string subject, string body, string htmlBody, string senderAddress, string senderDisplayName, string[] attachmentPaths)
    {
        Recipients = recipients;
        Subject = subject;
        TextBody = body;
        HtmlBody = htmlBody;
        AttachmentPaths = attachmentPaths;
        SenderAddress = senderAddress;
        SenderDisplayName = senderDisplayName;
    }

    public string[] Recipients { get; set; }

    public string Subject { get; set; }

    public string TextBody { get; set; }

    public string HtmlBody { get; set; }

    public string[] AttachmentPaths { get; set; }

    public Dictionary<string, Stream> AttachmentsStreams { get; set; }

    public string SenderAddress { get; set; }

    public string SenderDisplayName { get; set; }
}
