/*
 * Sends a batch of EmailMessage objects over one MailKit SMTP connection. SendAsync validates the
 * batch, then connects and authenticates with the settings in SmtpEmailConfig. For each message it
 * gathers the attachment streams into a shared name-keyed dictionary, builds a MimeMessage through
 * EmailBuilder and sends it. Streams it opened from files are disposed after each message. When
 * the batch ends, whether or not it succeeded, the client disconnects and every file listed in any
 * message's AttachmentPaths is deleted. A failure on any message stops the rest of the batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;

using MailKit.Net.Smtp;
using MailKit.Security;

using Microsoft.Identity.Client;

using MimeKit;

using Serilog;

using Dratavo.Connect.Email.DataStructures;

namespace Dratavo.Connect.Email;

[SuppressMessage("ReSharper", "UseAwaitUsing", Justification = "With the recommended using disposal for MailKit resources won't use the Async disconnect Method.")]
public class EmailSender : IEmailSender
{
    /// <summary>
    /// Port 465 means TLS from the first byte; any other port with EnableSsl upgrades through
    /// STARTTLS.
    /// </summary>
    private const int DefaultSslPort = 465;
    private const int DefaultPort = 25;
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    public async Task SendAsync(IEnumerable<EmailMessage> emailMessages, SmtpEmailConfig smtpEmailConfig)
    {
        Log.Debug("Connecting to SMTP server. host:{Host} port:{Port} useSsl:{EnableSsl}", smtpEmailConfig.Host, smtpEmailConfig.Port, smtpEmailConfig.EnableSsl);
        ValidateMessages(emailMessages);

        using (var smtpClient = new SmtpClient())
        {
            // Accepts the server certificate only when the platform reported no SSL policy errors.
            smtpClient.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;

            // One dictionary reused for every message in the batch, keyed by file name, and cleared
            // after each message.
            var fileStreams = new Dictionary<string, Stream>();
            try
            {
                // Connecting and authenticating happen once for the whole batch; a failure here
                // skips every message but still reaches the finally block.
                await ConnectClientAsync(smtpEmailConfig, smtpClient);

                foreach (var emailMessage in emailMessages)
                {
                    try
                    {
                        // Two attachments with the same key in one message make Dictionary.Add
                        // throw, which stops the batch. This includes two paths in different
                        // folders that share a file name.
                        LoadAttachmentsStreams(emailMessage, fileStreams);
                        var mimeMessage = GetMimeMessage(emailMessage, fileStreams);
                        await SendAsync(emailMessage, smtpClient, mimeMessage);
                    }
                    finally
                    {
                        // Only streams opened from AttachmentPaths are disposed here; streams from
                        // AttachmentsStreams came from the caller and stay open.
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
                        // Clearing keeps one message's attachments out of the next message built
                        // from the same dictionary.
                        fileStreams.Clear();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Fail to send email due to exception");
                throw;
            }
            finally
            {
                await smtpClient.DisconnectAsync(true).ConfigureAwait(false);
                var filePaths = Array.Empty<string>();
                // Every path of every message is deleted, including messages never reached and
                // paths the caller supplied directly rather than temp files from
                // EmailMessageBuilder.
                foreach (var emailMessage in emailMessages)
                {
                    if (emailMessage.AttachmentPaths != null && emailMessage.AttachmentPaths.Count() > 0)
                    {
                        filePaths = filePaths.Concat(emailMessage.AttachmentPaths).ToArray();
                    }
                }
                DeleteEmailFilesIfExist(filePaths);
            }
        }
    }

    /// <summary>
    /// Wraps the send so the failing message's subject is logged before the exception is rethrown.
    /// </summary>
    private async Task SendAsync(EmailMessage emailMessage, SmtpClient smtpClient, MimeMessage mimeMessage)
    {
        try
        {
            Log.Information("Sending email...");
            await smtpClient.SendAsync(mimeMessage).ConfigureAwait(false);
            Log.Information("Sent email");
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Exception caught in sending mail message with subject: {EmailMessageSubject}", emailMessage?.Subject);
            throw;
        }
    }

    private async Task ConnectClientAsync(SmtpEmailConfig smtpEmailConfig, SmtpClient smtpClient)
    {
        SecureSocketOptions secureSocketOption;

        // Example: Port null with EnableSsl gives 465 and SslOnConnect. Port 587 with EnableSsl
        // gives 587 and StartTls. EnableSsl false gives 25, or the configured port, with no TLS.
        var port = smtpEmailConfig.Port ?? (smtpEmailConfig.EnableSsl ? DefaultSslPort : DefaultPort);
        secureSocketOption = SecureSocketOptions.None;

        if (smtpEmailConfig.EnableSsl)
        {
            secureSocketOption = port == DefaultSslPort ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls;
        }

        try
        {
            await smtpClient.ConnectAsync(smtpEmailConfig.Host, port, secureSocketOption).ConfigureAwait(false);
        }
        catch (SslHandshakeException sslHandshakeException)
        {
            // Only the 465-with-SSL case retries, on the same port with STARTTLS. If that second
            // connect throws, the catch below does not see it, and it propagates without this
            // method's log line.
            if (port == DefaultSslPort && smtpEmailConfig.EnableSsl)
            {
                Log.Warning("Exception happens while SSL handshake. Retry with StartTLS");
                secureSocketOption = SecureSocketOptions.StartTls;
                await smtpClient.ConnectAsync(smtpEmailConfig.Host, port, secureSocketOption).ConfigureAwait(false);
            }
            else
            {
                Log.Error("Exception happens while SSL handshake: {EMessage}", sslHandshakeException.Message);
                throw;
            }
        }
        catch (Exception exception)
        {
            Log.Error("Exception happens while connect: {EMessage}", exception.Message);
            throw;
        }

        try
        {
            // Each case reads a different subset of the config; None sends mail without
            // authenticating.
            switch (smtpEmailConfig.AuthenticationType)
            {
            case EmailAuthenticationType.None:
                break;
            case EmailAuthenticationType.Basic:
                await smtpClient.AuthenticateAsync(smtpEmailConfig.Username, smtpEmailConfig.Password).ConfigureAwait(false);
                break;
            case EmailAuthenticationType.Office365:
                var token = await GetOffice365OAuthTokenAsync(smtpEmailConfig.Username, smtpEmailConfig.ClientId, smtpEmailConfig.TenantId, smtpEmailConfig.ClientSecret)
                    .ConfigureAwait(false);
                await smtpClient.AuthenticateAsync(token).ConfigureAwait(false);
                break;
            case EmailAuthenticationType.GoogleModern:
                var googleModernToken = await GetGmailOAuthTokenAsync(smtpEmailConfig.Username, smtpEmailConfig.ClientId, smtpEmailConfig.ClientSecret, smtpEmailConfig.RefreshToken)
                    .ConfigureAwait(false);
                await smtpClient.AuthenticateAsync(googleModernToken).ConfigureAwait(false);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(smtpEmailConfig.AuthenticationType), $"Unexpected email authentication type {smtpEmailConfig.AuthenticationType}");
            }
        }
        catch (Exception exception)
        {
            Log.Error("Exception when authenticating client credentials: {EMessage}", exception.Message);
            throw;
        }
    }

    /// <summary>
    /// Builds a credential that holds only the stored refresh token and refreshes it, so each
    /// connection gets a new Google access token. That token is paired with the username for SASL
    /// XOAUTH2.
    /// </summary>
    private async Task<SaslMechanismOAuth2> GetGmailOAuthTokenAsync(string username, string clientId, string clientSecret, string refreshToken)
    {
        var token = new TokenResponse
        {
            RefreshToken = refreshToken
        };

        var initializer = new GoogleAuthorizationCodeFlow.Initializer
        {
            ClientSecrets = new ClientSecrets
            {
                ClientId = clientId,
                ClientSecret = clientSecret
            }
        };
        var flow = new GoogleAuthorizationCodeFlow(initializer);
        var credential = new UserCredential(flow, username, token);

        await credential.RefreshTokenAsync(System.Threading.CancellationToken.None);
        return new SaslMechanismOAuth2(username, credential.Token.AccessToken);
    }

    /// <summary>
    /// Uses the MSAL client-credentials flow: the app authenticates with its own secret for the
    /// tenant and requests the Exchange Online .default scope. The token is then paired with the
    /// username for SASL.
    /// </summary>
    private static async Task<SaslMechanismOAuth2> GetOffice365OAuthTokenAsync(string username, string clientId, string tenantId, string clientSecret)
    {
        var app = ConfidentialClientApplicationBuilder.Create(clientId)
            .WithAuthority($"https://login.microsoftonline.com/{tenantId}/v2.0", true)
            .WithClientSecret(clientSecret)
            .Build();

        string[] scopes = { "https://outlook.office365.com/.default" };
        var authResult = await app.AcquireTokenForClient(scopes).ExecuteAsync().ConfigureAwait(false);
        return new SaslMechanismOAuth2(username, authResult.AccessToken);
    }

    /// <summary>
    /// Looks up attachment streams by key in fileStreams, which LoadAttachmentsStreams must have
    /// filled for this message first; a missing key throws KeyNotFoundException.
    /// </summary>
    private MimeMessage GetMimeMessage(EmailMessage emailMessage, Dictionary<string, Stream> fileStreams)
    {
        try
        {
            var builder = new EmailBuilder();
            builder.AddSender(emailMessage.SenderAddress, emailMessage.SenderDisplayName);
            builder.AddRecipients(emailMessage.Recipients);
            builder.SetSubject(emailMessage.Subject);
            builder.SetTextBody(emailMessage.TextBody);
            builder.SetHtmlBody(emailMessage.HtmlBody);
            if (emailMessage.AttachmentPaths != null)
            {
                foreach (var attachmentPath in emailMessage.AttachmentPaths)
                {
                    // The key is the file name only, matching how LoadAttachmentsStreams stored
                    // it.
                    builder.AddAttachment(attachmentPath, fileStreams[Path.GetFileName(attachmentPath)]);
                }
            }

            if (emailMessage.AttachmentsStreams != null)
            {
                foreach (var attachment in emailMessage.AttachmentsStreams)
                {
                    builder.AddAttachment(attachment.Key, fileStreams[attachment.Key]);
                }
            }
            return builder.GetMailMessage();
        }
        catch (Exception exc)
        {
            // Every build failure, such as an invalid recipient or a blank subject, is logged and
            // replaced by an ArgumentException that lists the input fields but drops the original
            // exception.
            Log.Error(exc, "Exception happens when building mail message with subject: {EmailMessageSubject}", emailMessage?.Subject);
            throw new ArgumentException($"{nameof(EmailMessage.SenderAddress)}, {nameof(EmailMessage.Recipients)}, {nameof(EmailMessage.Subject)}, {nameof(EmailMessage.TextBody)}");
        }
    }

    /// <summary>
    /// Opens each AttachmentPaths file for reading and registers the caller's in-memory streams
    /// under their keys, so GetMimeMessage can look all of them up by name.
    /// </summary>
    private void LoadAttachmentsStreams(EmailMessage emailMessage, Dictionary<string, Stream> fileStreams)
    {
        if (emailMessage?.AttachmentPaths != null)
        {
            foreach (var attachmentPath in emailMessage.AttachmentPaths)
            {
                // Opened file streams are handed to MimeKit and not disposed here; the caller
                // disposes them after the message is sent.
                fileStreams.Add(Path.GetFileName(attachmentPath), File.OpenRead(attachmentPath));
            }
        }

        if (emailMessage?.AttachmentsStreams != null)
        {
            foreach (var attachment in emailMessage.AttachmentsStreams)
            {
                fileStreams.Add(attachment.Key, attachment.Value);
            }
        }
    }

    private void ValidateMessages(IEnumerable<EmailMessage> emailMessages)
    {
        // A null entry anywhere rejects the whole batch before any connection is made. The
        // sequence is enumerated here and again later, so it should yield the same items each
        // time.
        if (emailMessages == null || !emailMessages.Any() || emailMessages.Any(x => x == null))
        {
            throw new ArgumentException("Email messages are null or empty");
        }
    }

    /// <summary>
    /// Missing files are skipped, and an IOException on delete is logged rather than thrown, so a
    /// failed delete does not replace the send outcome; other exception types still propagate.
    /// </summary>
    private static void DeleteEmailFilesIfExist(string[] filePaths)
    {
        foreach (var filePath in filePaths)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (IOException exception)
                {
                    Log.Error(exception, "Failed to delete the temporary report file {FilePath}.", filePath);
                }
            }
        }
    }
}
