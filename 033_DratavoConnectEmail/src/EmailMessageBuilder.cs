/*
 * Fills an EmailMessage field by field and decides how its attachments are carried. When their
 * combined length is within MaxSizeForInMemoryUse, the caller's streams are kept as they are.
 * Otherwise each stream is copied to a new temp file and only the path is stored. The setters
 * store values unchecked; validation happens later, when EmailSender builds the MIME message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Serilog;

using Dratavo.Connect.Email.DataStructures;

namespace Dratavo.Connect.Email;

public class EmailMessageBuilder
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    private static int MaxSizeForInMemoryUse = 100000000; // Attachement size less than 100MB will be in memory, otherwise will be file attachment
    private EmailMessage emailMessage;

    public EmailMessageBuilder()
    {
        emailMessage = new EmailMessage();
    }

    public void AddSender(string senderAddress)
    {
        emailMessage.SenderAddress = senderAddress;
    }

    public void AddRecipients(string[] recipients)
    {
        emailMessage.Recipients = recipients;
    }

    public void SetSubject(string subject)
    {
        emailMessage.Subject = subject;
    }

    public void SetTextBody(string textBody)
    {
        emailMessage.TextBody = textBody;
    }

    public void SetHtmlBody(string htmlBody)
    {
        emailMessage.HtmlBody = htmlBody;
    }


    public void AddAttachments(Dictionary<string, Stream> streams)
    {
        if (streams == null)
        {
            // If there is no attachment, return
            return;
        }

        long totalSizeOfAttachments = 0;

        foreach (var stream in streams)
        {
            // Every entry is checked before anything is stored, so one bad name or empty stream
            // leaves the message unchanged. Length is read here, so each stream must support it.
            if (string.IsNullOrEmpty(stream.Key)
                || Path.GetInvalidFileNameChars().Any(x => stream.Key.Contains(x)))
            {
                throw new ArgumentException("Email attachment name is invalid");
            }
            if (stream.Value == null || stream.Value.Length == 0)
            {
                throw new ArgumentException("Email Attachemnt is empty");
            }
            totalSizeOfAttachments += stream.Value.Length;
        }

        // Example: streams of 60,000,000 and 50,000,000 bytes total 110,000,000, which is above
        // 100,000,000, so both go to temp files. A total of exactly 100,000,000 stays in memory
        // because the limit is inclusive.
        if (totalSizeOfAttachments <= MaxSizeForInMemoryUse)
        {
            emailMessage.AttachmentsStreams = streams; ;
        }
        else
        {
            foreach (var stream in streams)
            {
                // Files are named after the attachment key in their own new folder under the temp
                // folder, so equal names from concurrent calls map to different paths.
                var fileFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(fileFolder);
                var filePath = Path.Combine(fileFolder, stream.Key ?? "");
                var fileStream = File.Create(filePath);
                // Rewinds first because the caller may have written or read the stream, which
                // would leave its position at the end.
                stream.Value.Seek(0, SeekOrigin.Begin);
                stream.Value.CopyTo(fileStream);
                fileStream.Close();
                // Each call appends to the existing paths; EmailSender deletes every listed file
                // once the batch ends.
                emailMessage.AttachmentPaths = (emailMessage.AttachmentPaths ?? Array.Empty<string>()).Append(filePath).ToArray();
            }
        }
    }

    public EmailMessage GetEmailMessage()
    {
        // Returns the builder's own instance, so later calls on the builder still change it.
        return emailMessage;
    }
}
