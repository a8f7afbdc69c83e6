/*
 * Extension form of the same OS-based decryption as DecryptionExtension, taking the cloud settings
 * as an argument instead of from options. WebHostingExtension.ConfigureKestrelServer uses it on
 * raw configuration values.
 */
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.NetStandard.Abstractions.Cryptography;
using Dratavo.NetStandard.Cryptography;
using System.Runtime.InteropServices;

namespace Dratavo.CloudLink.Broker.Utils
{
    public static class DecryptionUtility
    {
        public static string DecryptText(this string stringEnvelope, CloudParameterStoreConfiguration cloudParameterStoreConfiguration)
        {
            // Null text gives null. Off Windows, the settings object must be non-null because its
            // properties are read directly.
            return stringEnvelope == null
                ? null
                : RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                    ? CryptoProviderFactory.CreateDefaultCryptoProvider().DecryptText(stringEnvelope)
                    : CryptoProviderFactory.CreateCloudCryptoProvider(
                        cloudParameterStoreConfiguration.Region,
                        cloudParameterStoreConfiguration.Name,
                        cloudParameterStoreConfiguration.ClientId,
                        cloudParameterStoreConfiguration.ClientSecret,
                        cloudParameterStoreConfiguration.AwsProfile).DecryptText(stringEnvelope);
        }
    }
}
