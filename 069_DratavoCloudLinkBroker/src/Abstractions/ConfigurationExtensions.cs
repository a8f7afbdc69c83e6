/*
 * Turns encrypted certificate settings into an X509Certificate2 and offers null-tolerant
 * decryption of configuration envelopes. The actual decryption is handed to the injected
 * DecryptionExtension.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Dratavo.CloudLink.Broker.Utils;
using Dratavo.NetStandard.Abstractions;

namespace Dratavo.CloudLink.Broker.Abstractions
{
    public class ConfigurationExtensions
    {
        private readonly IConfiguration _configuration;
        private readonly DecryptionExtension _decryptionExtension;

        public ConfigurationExtensions(IConfiguration configuration, DecryptionExtension decryptionExtension, IOptions<KestrelServerOptions> options)
        {
            _configuration = configuration;
            _decryptionExtension = decryptionExtension;
        }

        /// <summary>
        /// Both envelopes must hold non-blank text before anything is decrypted. A null or blank
        /// value throws ArgumentException naming the property.
        /// </summary>
        public X509Certificate2 ToX509Certificate(CertificateConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            if (string.IsNullOrWhiteSpace(configuration.Certificate?.Value))
                throw new ArgumentException(nameof(configuration.Certificate));

            if (string.IsNullOrWhiteSpace(configuration.Password?.Value))
                throw new ArgumentException(nameof(configuration.Password));

            // The decrypted certificate value serves as either a path or the content itself. If a
            // file exists at that path, its bytes are used; otherwise the text is parsed as
            // Base64, which throws FormatException when it is neither.
            var filePath = DecryptText(configuration.Certificate);
            var bytes = File.Exists(filePath) ? File.ReadAllBytes(filePath) : Convert.FromBase64String(filePath);
            return new X509Certificate2(bytes, DecryptText(configuration.Password));
        }

        /// <summary>
        /// Returns null for a null envelope or a null value without calling the decryptor.
        /// </summary>
        public string DecryptText(StringEnvelope stringEnvelope)
        {
            return stringEnvelope?.Value == null ? null : _decryptionExtension.DecryptText(stringEnvelope);
        }
    }
}
