/*
 * Sends a batch of EmailMessage objects over a single SMTP connection. SendAsync validates the
 * batch, then connects and authenticates once. For each message it loads attachment streams into a
 * dictionary keyed by file name, builds the MimeMessage through EmailBuilder, sends it and
 * disposes the file streams it opened. Once connection has been attempted, the client disconnects
 * at the end and every file listed in any message's AttachmentPaths is deleted. Any failure is
 * logged and rethrown, and the remaining messages are not sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Identity.Client;
using MimeKit;
using Serilog;
using Dratavo.IoT.Email.DataStructures;

namespace Dratavo.IoT.Email
{
    public class EmailSender : IEmailSender
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);
        /// <summary>
        /// Port 465 is treated as implicit TLS; any other port with EnableSsl uses STARTTLS.
        /// </summary>
        private const int DefaultSslPort = 465;
        private const int DefaultPort = 25;

        public async Task SendAsync(IEnumerable<EmailMessage> emailMessages, SmtpEmailConfig smtpEmailConfig)
        {
            Log.Debug("Connecting to SMTP server. host:{Host} port:{Port} useSsl:{EnableSsl}",
                smtpEmailConfig.Host,
                smtpEmailConfig.Port,
                smtpEmailConfig.EnableSsl);

            // emailMessages is enumerated several times (validation, sending and cleanup), so it
            // must yield the same messages each time.
            ValidateMessages(emailMessages);
            using var smtpClient = new SmtpClient();
            // The server certificate is accepted only when the platform reports no SSL policy
            // errors.
            smtpClient.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;

            // Reused by every message in the batch, keyed by file name, and cleared after each
            // message.
            Dictionary<string, Stream> fileStreams = new Dictionary<string, Stream>();
            try
            {
                await ConnectClientAsync(smtpEmailConfig, smtpClient);

                foreach (var emailMessage in emailMessages)
                {
                    try
                    {
                        // Duplicate file names within one message make the dictionary Add throw,
                        // which ends the batch.
                        LoadAttachmentsStreams(emailMessage, fileStreams);

                        MimeMessage mimeMessage = GetMimeMessage(emailMessage, fileStreams);

                        await SendAsync(emailMessage, smtpClient, mimeMessage);
                    }
                    finally
                    {
                        // Only streams opened from AttachmentPaths are disposed here. Streams from
                        // AttachmentsStreams belong to the caller and are only removed from the
                        // dictionary.
                        if (emailMessage.AttachmentPaths != null)
                        {
                            foreach (var attachmentPath in emailMessage.AttachmentPaths)
                            {
                                if (fileStreams.TryGetValue(Path.GetFileName(attachmentPath), out var fileStream))
                                {
                                    fileStream.Dispose();
                                }
                            }
                        }
                        // Clearing lets the next message reuse the same file names without
                        // collisions.
                        fileStreams.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fail to send email due to exception");
                throw;
            }
            finally
            {
                // Gracefully disconnect from server
                await smtpClient.DisconnectAsync(quit: true).ConfigureAwait(false);
                // Gathers paths from all messages, including paths a caller set directly rather
                // than temp files from EmailMessageBuilder, and deletes those that exist.
                var attachmentsPaths = new string[] { };
                foreach (var emailMessage in emailMessages)
                {
                    if (emailMessage.AttachmentPaths != null && emailMessage.AttachmentPaths.Count() > 0)
                    {
                        attachmentsPaths = attachmentsPaths.Concat(emailMessage.AttachmentPaths).ToArray();
                    }
                }
                DeleteEmailFilesIfExist(attachmentsPaths);

            }
        }

        /// <summary>
        /// Logs the subject of a failed message and rethrows, so the outer loop stops.
        /// </summary>
        private async Task SendAsync(EmailMessage emailMessage, SmtpClient smtpClient, MimeMessage mimeMessage)
        {
            try
            {
                Log.Information("Sending email...");
                await smtpClient.SendAsync(mimeMessage).ConfigureAwait(false);
                Log.Information("Sent email");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception caught in sending mail message with subject: {EmailMessageSubject}", emailMessage?.Subject);
                throw;
            }
        }

        private async Task ConnectClientAsync(SmtpEmailConfig smtpEmailConfig, SmtpClient smtpClient)
        {
            // Example: Port null with EnableSsl gives port 465 and SslOnConnect; Port 587 with
            // EnableSsl gives StartTls; with EnableSsl false, port 25 (or the set port) is used
            // with no TLS.
            var port = smtpEmailConfig.Port ?? (smtpEmailConfig.EnableSsl ? DefaultSslPort : DefaultPort);

            var secureSocketOption = SecureSocketOptions.None;
            if (smtpEmailConfig.EnableSsl)
            {
                secureSocketOption = (port == DefaultSslPort)
                    ? SecureSocketOptions.SslOnConnect
                    : SecureSocketOptions.StartTls;
            }

            try
            {
                await smtpClient.ConnectAsync(smtpEmailConfig.Host, port, secureSocketOption).ConfigureAwait(false);
            }
            catch (SslHandshakeException ex)
            {
                // A handshake failure on 465 is retried once on the same port with STARTTLS. If
                // that retry throws, the exception leaves this method without passing through the
                // general catch below.
                if (port == DefaultSslPort && smtpEmailConfig.EnableSsl)
                {
                    Log.Warning("Exception happens while SSL handshake. Retry with StartTLS");
                    secureSocketOption = SecureSocketOptions.StartTls;
                    await smtpClient.ConnectAsync(smtpEmailConfig.Host, port, secureSocketOption).ConfigureAwait(false);
                }
                else
                {
                    Log.Error("Exception happens while SSL handshake: {EMessage}", ex.Message);
                    throw;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception happens while connect: {EMessage}", ex.Message);
                throw;
            }

            try
            {
                // Authentication runs on the connected client. None skips it, Basic sends the
                // username and password, and Office365 first fetches an app token and sends it via
                // XOAUTH2 under Username.
                switch (smtpEmailConfig.AuthenticationType)
                {
                    case EmailAuthenticationType.Basic:
                        await smtpClient.AuthenticateAsync(smtpEmailConfig.Username, smtpEmailConfig.Password).ConfigureAwait(false);
                        break;
                    case EmailAuthenticationType.Office365:
                        var oauth2 = await GetOffice365OAuthTokenAsync(smtpEmailConfig.Username, smtpEmailConfig.ClientId, smtpEmailConfig.TenantId, smtpEmailConfig.ClientSecret).ConfigureAwait(false);
                        await smtpClient.AuthenticateAsync(oauth2).ConfigureAwait(false);
                        break;
                    case EmailAuthenticationType.None:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(smtpEmailConfig.AuthenticationType), $"Unexpected email authentication type {smtpEmailConfig.AuthenticationType}");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception when authenticating client credentials: {EMessage}", ex.Message);
                throw;
            }

        }

        /// <summary>
        /// Builds a confidential client for the tenant on every call and obtains an app-only token
        /// for the Outlook .default scope using the client secret. The token is paired with the
        /// mailbox username for SASL.
        /// </summary>
        private static async Task<SaslMechanismOAuth2> GetOffice365OAuthTokenAsync(string username, string clientId, string tenantId, string clientSecret)
        {
            var authority = $"https://login.microsoftonline.com/{tenantId}/v2.0";
            var scopes = new[] { "https://outlook.office365.com/.default" };

            var app = ConfidentialClientApplicationBuilder.Create(clientId)
                .WithAuthority(authority, withTenantId: true)
                .WithClientSecret(clientSecret)
                .Build();

            var auth = await app.AcquireTokenForClient(scopes)
                .ExecuteAsync().ConfigureAwait(false);

            return new SaslMechanismOAuth2(username, auth.AccessToken);
        }

        /// <summary>
        /// Any failure, including a missing stream key or an invalid address, is logged with its
        /// original exception. It is then replaced by an ArgumentException listing fields to check,
        /// so callers do not see the original exception type.
        /// </summary>
        private MimeMessage GetMimeMessage(EmailMessage emailMessage, Dictionary<string, Stream> fileStreams)
        {
            try
            {
                var emailBuilder = new EmailBuilder();

                emailBuilder.AddSender(emailMessage.SenderAddress, emailMessage.SenderDisplayName);
                emailBuilder.AddRecipients(emailMessage.Recipients);
                emailBuilder.SetSubject(emailMessage.Subject);
                emailBuilder.SetTextBody(emailMessage.TextBody);
                emailBuilder.SetHtmlBody(emailMessage.HtmlBody);

                if (emailMessage.AttachmentPaths != null)
                {
                    foreach (var attachmentPath in emailMessage.AttachmentPaths)
                    {
                        // Streams are looked up by file name, matching the keys
                        // LoadAttachmentsStreams stored, and AddAttachment uses that same name as
                        // the attachment file name.
                        emailBuilder.AddAttachment(attachmentPath, fileStreams[Path.GetFileName(attachmentPath)]);
                    }
                }

                if (emailMessage.AttachmentsStreams != null)
                {
                    foreach (var kv in emailMessage.AttachmentsStreams)
                    {
                        emailBuilder.AddAttachment(kv.Key, fileStreams[kv.Key]);
                    }
                }

                return emailBuilder.GetMailMessage();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception happens when building mail message with subject: {EmailMessageSubject}", emailMessage?.Subject);
                throw new ArgumentException("SenderAddress, Recipients, Subject, TextBody");
            }
        }

        /// <summary>
        /// Opens each attachment path for reading and merges caller streams into fileStreams, so
        /// GetMimeMessage can find every attachment by name. A missing file makes File.OpenRead
        /// throw, which aborts the batch.
        /// </summary>
        private void LoadAttachmentsStreams(EmailMessage emailMessage, Dictionary<string, Stream> fileStreams)
        {
            if (emailMessage?.AttachmentPaths != null)
            {
                foreach (var attachmentPath in emailMessage.AttachmentPaths)
                {
                    // Files are opened here; these streams are passed to MimeKit and read during
                    // sending, and the caller disposes them after the message is sent.
                    fileStreams.Add(Path.GetFileName(attachmentPath), File.OpenRead(attachmentPath));
                }
            }
            if (emailMessage?.AttachmentsStreams != null)
            {
                foreach (var kv in emailMessage.AttachmentsStreams)
                {
                    fileStreams.Add(kv.Key, kv.Value);
                }
            }
        }

        /// <summary>
        /// Rejects a null or empty batch, or any null entry, before connecting, so no connection is
        /// opened for that input.
        /// </summary>
        private void ValidateMessages(IEnumerable<EmailMessage> emailMessages)
        {
            if (emailMessages == null || !emailMessages.Any() ||
                emailMessages.Any(x => x == null))
            {
                throw new ArgumentException("Email messages are null or empty");
            }
        }

        /// <summary>
        /// Only IOException is logged and swallowed; other failures, such as denied access,
        /// propagate out of the finally block.
        /// </summary>
        private static void DeleteEmailFilesIfExist(string[] filePaths)
        {
            if (filePaths != null)
            {
                foreach (string tempFilePath in filePaths)
                {
                    if (File.Exists(tempFilePath))
                    {
                        try
                        {
                            File.Delete(tempFilePath);
                        }
                        catch (IOException ex)
                        {
                            Log.Error(ex, "Failed to delete the temporary report file {FilePath}.", tempFilePath);
                        }
                    }
                }
            }
        }
    }

}
