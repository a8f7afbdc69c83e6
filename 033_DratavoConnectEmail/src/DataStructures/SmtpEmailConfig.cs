/*
 * Holds the SMTP connection and authentication settings that EmailSender reads for one batch. A
 * null Port lets the sender pick 465 when EnableSsl is set and 25 otherwise. Which credential
 * fields matter depends on AuthenticationType: Basic reads Username and Password, while Office365
 * reads Username, ClientId, TenantId and ClientSecret.
 */
namespace Dratavo.Connect.Email.DataStructures;

public class SmtpEmailConfig
{
    public SmtpEmailConfig(string host, int? port, EmailAuthenticationType authenticationType, string username, string password, string clientId, string tenantId, string clientSecret, bool enableSsl, string refreshToken)
    {
        Host = host;
        Port = port;
        AuthenticationType = authenticationType;
        Username = username;
        Password = password;
        ClientId = clientId;
        TenantId = tenantId;
        ClientSecret = clientSecret;
        EnableSsl = enableSsl;
        RefreshToken = refreshToken;
    }

    public string Host { get; set; }
    public int? Port { get; set; }
    public EmailAuthenticationType AuthenticationType { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string ClientId { get; set; }
    public string TenantId { get; set; }
    public string ClientSecret { get; set; }
    public bool EnableSsl { get; set; }
    public string RefreshToken { get; set; }
}
