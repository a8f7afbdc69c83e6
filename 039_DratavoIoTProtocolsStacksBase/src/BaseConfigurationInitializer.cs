/*
 * Builds a validated TConfig from the AppSettings section of a file-based configuration and
 * prepares the global decryption that it depends on. InitializeAndGetConfig fixes the order of
 * steps: bind, validate, install the process-wide ConfigEncryptionUtility from the key and
 * certificate settings, decrypt the certificate password with it, then set up the management
 * server list.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
    public class BaseConfigurationInitializer<TConfig>
        where TConfig : BaseConfiguration
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);

        public BaseConfigurationInitializer(IConfigurationRoot configurationFromFile)
        {
            ConfigurationFromFile = configurationFromFile;
        }

        protected TConfig Configuration { get; private set; } // not initialized until InitializeAndGetConfig called

        protected IConfigurationRoot ConfigurationFromFile { get; }

        public virtual TConfig InitializeAndGetConfig()
        {
            // If the section is missing, Get returns null, and the ValidationContext constructor
            // in ValidateConfiguration throws ArgumentNullException.
            Configuration = ConfigurationFromFile.GetSection("AppSettings").Get<TConfig>();

            ValidateConfiguration();

            CreateGlobalConfigEncryptionUtility();

            // Depends on the utility installed by the previous step, since it decrypts through
            // ConfigEncryptionUtility.Instance.
            DecryptCommonCertificatePasswords();

            Configuration.InitManagementServersList();

            return Configuration;
        }

        protected virtual void CreateGlobalConfigEncryptionUtility()
        {
            ConfigEncryptionUtility.Initialize(
                new ConfigEncryptionUtility(Configuration.EncryptionKeySecured, Configuration.EncryptionCertificateFileName));
        }

        private void ValidateConfiguration()
        {
            var validationResults = new List<ValidationResult>();
            var context = new ValidationContext(Configuration);
            // Passing true checks every validation attribute, not only Required. The thrown
            // message joins all failure messages with spaces.
            if (!Validator.TryValidateObject(Configuration, context, validationResults, true))
            {
                throw new Exception($"Config validation failed with reasons: {string.Join(" ", validationResults)}");
            }
        }

        private void DecryptCommonCertificatePasswords()
        {
            Configuration.CertificatePassword =
                ConfigEncryptionUtility.Instance.DecryptConfigValue(Configuration.CertificatePasswordSecured);
        }
    }
}
