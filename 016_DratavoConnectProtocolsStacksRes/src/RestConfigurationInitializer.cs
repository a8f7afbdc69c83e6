/*
 * Builds the REST stack configuration through the shared base initializer, then fills in the plain
 * certificate password by decrypting its secured form.
 */
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Rest.Configurations;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    public class RestConfigurationInitializer : BaseConfigurationInitializer<RestConfiguration>
    {
        public RestConfigurationInitializer(IConfigurationRoot configurationFromFile) : base(configurationFromFile)
        {
        }

        public override RestConfiguration InitializeAndGetConfig()
        {
            // The base return value is discarded. This override returns the Configuration property
            // after adding the decrypted field.
            base.InitializeAndGetConfig();

            // Decryption runs after the base call and reads from the same Configuration object, so
            // the returned object carries both forms.
            Configuration.WhrCertificatePassword =
                ConfigEncryptionUtility.Instance.DecryptConfigValue(Configuration.WhrCertificatePasswordSecured);

            return Configuration;
        }
    }
}
