/*
 * Holds the connection and sign-in settings that EmailSender reads once per batch to connect and
 * authenticate its SMTP client.
 */
namespace Dratavo.IoT.Email.DataStructures
{
    public class SmtpEmailConfig
    {
        public SmtpEmailConfig(string host, int? port, EmailAuthenticationType authenticationType, string username, string password, string? clientId, string? tenantId, string? clientSecret, bool enableSsl)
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
        }

        public string Host { get; set; }
        /// <summary>
        /// Null lets EmailSender pick 465 when EnableSsl is set and 25 otherwise.
        /// </summary>
        public int? Port { get; set; }
        public EmailAuthenticationType AuthenticationType { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// ClientId, TenantId and ClientSecret are read only for Office365 authentication; Username
        /// is used by both Basic and Office365.
        /// </summary>
        public string? ClientId { get; set; }
        public string? TenantId { get; set; }
        public string? ClientSecret { get; set; }
        public bool EnableSsl { get; set; }
    }
}
