/*
 * Builds the RestConfiguration through the base initializer, then replaces the certificate
 * password with the decrypted secured value. This order is needed because the secured value exists
 * only after base initialization fills Configuration.
 */
using Microsoft.Extensions.Configuration;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Common.Encryption;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    public class RestConfigurationInitializer : BaseConfigurationInitializer<RestConfiguration>
    {
        public RestConfigurationInitializer(IConfigurationRoot configurationFromFile) : base(configurationFromFile)
        {
        }

        public override RestConfiguration InitializeAndGetConfig()
        {
            base.InitializeAndGetConfig();
            Configuration.WhrCertificatePassword = ConfigEncryptionUtility.Instance.DecryptConfigValue(
                Configuration.WhrCertificatePasswordSecured);
            return Configuration;
        }
    }
}
