/*
 * Binds the service's own settings from the AppSettings section, mapping configuration keys such
 * as ls_listen_port and hostaddress onto properties.
 */
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.LoggingService.Api.Options
{
    /// <summary>
    /// Raw Configuration Settings from AppConfig.json
    /// </summary>
    public class LoggingServiceOptions
    {
        public const string AppSettings = "AppSettings";

        [ConfigurationKeyName("componentId")]
        public string ComponentId { get; set; }

        [ConfigurationKeyName("hostaddress")]
        public string LoggingServiceFqdn { get; set; }

        [ConfigurationKeyName("ls_listen_port")]
        public int Port { get; set; }

        /// <summary>
        /// Has no key attribute, so it binds by its own property name.
        /// </summary>
        public string EncryptionCertificateFileName { get; set; }

        [ConfigurationKeyName("encryptionKeySecured")]
        public string EncryptionKeySecured { get; set; }

        [ConfigurationKeyName("dbServerName")]
        public string DbServerName { get; set; }

        public string UrlHttps => $"https://+:{Port}";
    }
}
