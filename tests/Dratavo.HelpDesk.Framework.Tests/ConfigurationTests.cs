using Xunit;

namespace Dratavo.HelpDesk.Framework.Tests
{
    /// <summary>
    /// The configuration providers map a configuration type's marked properties to settings of the settings store.
    /// </summary>
    public class ConfigurationTests
    {
        /// <summary>
        /// Read before anything is stored, a setting takes its DefaultValue; a group setting stored for group 5 is read
        /// there, another group falls back to the global value; an EncryptToStorage setting is stored encrypted and read
        /// back plain.
        /// </summary>
        [Fact]
        public void SettingsAreReadInTheProvidersGroupWithGlobalFallbackAndEncryptedSecrets()
        {
            Assert.Equal("587;group5.example;mail.example;encrypted;s3cret", Recipient.RunDriver("config"));
        }

        /// <summary>
        /// The caching provider answers from its cache though the store changed behind it; after a delete, a Required
        /// setting stored nowhere fails the read.
        /// </summary>
        [Fact]
        public void CachedConfigurationIsServedUntilDeletedAndARequiredSettingMustBeStored()
        {
            Assert.Equal("10;required", Recipient.RunDriver("cache"));
        }
    }
}
