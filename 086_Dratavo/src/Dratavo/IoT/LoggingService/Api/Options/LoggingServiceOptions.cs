/*
 * Options bound from configuration, where ConfigurationKeyName maps keys such as ls_listen_port
 * onto these properties.
 */
using Microsoft.Extensions.Configuration;
using Dratavo.IoT.Common;

namespace Dratavo.IoT.LoggingService.Api.Options
{
    public class LoggingServiceOptions
    {
        public const string AppSettings = "AppSettings";

        [ConfigurationKeyName("componentId")]
        public string ComponentId { get; set; }

        [ConfigurationKeyName("hostaddress")]
        public string LoggingServiceFqdn { get; set; }

        [ConfigurationKeyName("ls_listen_port")]
        public int Port { get; set; }

        public string EncryptionCertificateFileName { get; set; }

        [ConfigurationKeyName("encryptionKeySecured")]
        public string EncryptionKeySecured { get; set; }

        [ConfigurationKeyName("dbServerName")]
        public string DbServerName { get; set; }

        public string UrlHttps => $"https://+:{Port}";
    }
}
