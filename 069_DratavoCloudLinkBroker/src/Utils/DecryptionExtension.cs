/*
 * Decrypts configuration secrets held in StringEnvelope objects, choosing the crypto provider by
 * operating system. Windows uses the default provider; other systems use a cloud provider built
 * from the parameter-store settings.
 */
using Microsoft.Extensions.Options;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.Abstractions.Cryptography;
using Dratavo.NetStandard.Cryptography;
using System.Runtime.InteropServices;

namespace Dratavo.CloudLink.Broker.Utils
{
    /// <summary>
    /// Provides ability to decrypt configuration secrets.
    /// </summary>
    public class DecryptionExtension
    {
        private readonly CloudParameterStoreConfiguration _cloudParameterStoreConfiguration;

        /// <summary>
        /// Initializes a new instance of the <see cref="DecryptionExtension"/> class.
        /// </summary>
        public DecryptionExtension(IOptions<CloudParameterStoreConfiguration> cloudParameterStoreConfiguration)
        {
            // Captured once at construction; the Windows branch never reads these settings.
            _cloudParameterStoreConfiguration = cloudParameterStoreConfiguration.Value;
        }

        /// <summary>
        /// Decrypts text string.
        /// </summary>
        /// <param name="stringEnvelope">Envelope that contains encrypted string.</param>
        /// <returns>Decrypted string.</returns>
        public string DecryptText(StringEnvelope stringEnvelope)
        {
            // A null envelope or a null value yields null without creating any provider.
            if (stringEnvelope?.Value == null)
            {
                return null;
            }

            // A new provider is created on every call. The cloud branch passes all five settings,
            // with AwsProfile as the boolean read from configuration.
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? CryptoProviderFactory.CreateDefaultCryptoProvider().DecryptText(stringEnvelope.Value)
            : CryptoProviderFactory.CreateCloudCryptoProvider(
                     _cloudParameterStoreConfiguration.Region,
                     _cloudParameterStoreConfiguration.Name,
                     _cloudParameterStoreConfiguration.ClientId,
                     _cloudParameterStoreConfiguration.ClientSecret,
                     _cloudParameterStoreConfiguration.AwsProfile).DecryptText(stringEnvelope.Value);
        }
    }
}
