/*
 * Fills an EmailMessage for EmailSender and decides where attachment data is kept. Named streams
 * whose total length stays within 100,000,000 bytes are stored as given. Larger sets are copied to
 * files in the temp folder and recorded as attachment paths, which EmailSender reopens and later
 * deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dratavo.IoT.Email.DataStructures;
using Serilog;

namespace Dratavo.IoT.Email
{
    public class EmailMessageBuilder
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);
        /// <summary>
        /// Example: streams of 60 MB and 50 MB total 110,000,000 bytes, above this limit, so both
        /// are written to temp files; streams of 40 MB and 50 MB stay in memory.
        /// </summary>
        private static int MaxSizeForInMemoryUse = 100 * 1000 * 1000; //Bytes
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
            if (streams == null) return;

            long size = 0;
            foreach (var stream in streams)
            {
                // Every name must be non-empty and usable as a file name, since it may become one
                // on disk and EmailSender keys streams by it.
                if (string.IsNullOrEmpty(stream.Key) || Path.GetInvalidFileNameChars().Any(x => stream.Key.Contains(x)))
                {
                    throw new ArgumentException("Email attachment name is invalid");
                }

                // Reading Length requires seekable streams, and zero-length streams are rejected.
                if (stream.Value == null || stream.Value.Length == 0)
                {
                    throw new ArgumentException("Email Attachemnt is empty");
                }

                size += stream.Value.Length;
            }

            if (size > MaxSizeForInMemoryUse)
            {

                foreach (var stream in streams)
                {
                    // The file is named after the key in its own new folder under the temp folder,
                    // so equal names from concurrent calls map to different paths.
                    var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(folder);
                    var path = Path.Combine(folder, stream.Key ?? string.Empty);
                    var newFile = File.Create(path);
                    // Copying starts from position 0, wherever the caller left the stream.
                    stream.Value.Seek(0, SeekOrigin.Begin);
                    stream.Value.CopyTo(newFile);
                    newFile.Close();
                    // Paths are appended, so attachment paths already on this message are kept.
                    emailMessage.AttachmentPaths = (emailMessage.AttachmentPaths ?? Array.Empty<string>()).Append(path).ToArray();
                }
            }
            else
            {
                // The dictionary is stored by reference, so the caller's streams stay open and are
                // read when the message is sent.
                emailMessage.AttachmentsStreams = streams;
            }
        }

        public EmailMessage GetEmailMessage()
        {
            return emailMessage;
        }
    }
}
