/*
 * Carries one outgoing email from the builders to EmailSender, which turns it into a MIME message.
 * Attachments come either from file paths, opened by file name at send time, or from named
 * streams, and both kinds share one dictionary keyed by file name, so names must not repeat across
 * them.
 */
using System.Collections.Generic;
using System.IO;

namespace Dratavo.IoT.Email.DataStructures
{
    public class EmailMessage
    {
        public EmailMessage()
        {
        }

        /// <summary>
        /// Leaves AttachmentsStreams null; the body argument fills TextBody.
        /// </summary>
        public EmailMessage(string[] recipients, string subject, string body, string htmlBody,
            string senderAddress, string senderDisplayName, string[] attachmentPaths)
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
        public string? SenderDisplayName { get; set; }
    }
}
