namespace Dratavo.HelpDesk.Framework.Configuration.Providers
{
    using System;
    using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
    using Dratavo.HelpDesk.Framework.Core.Cryptography;

    /// <summary>
    /// Configuration providers over one settings store, one per group.
    /// </summary>
    public class ConfigurationProviderContainer : IConfigurationProviderContainer
    {
        public ConfigurationProviderContainer(ISettingsDataProvider settingsDataProvider, IRsaKey asymmetricKey)
        {
            SettingsDataProvider = settingsDataProvider ?? throw new ArgumentNullException(nameof(settingsDataProvider));
            // Unlike the settings store, the key is not checked, so it may be null here.
            AsymmetricKey = asymmetricKey;
        }

        private ISettingsDataProvider SettingsDataProvider { get; }

        private IRsaKey AsymmetricKey { get; }

        public IConfigurationProvider GetConfigurationProvider(int? groupId)
        {
            // A new provider is created on every call, nothing is cached, and a null groupId is
            // passed through unchanged.
            return new DefaultConfigurationProvider(SettingsDataProvider, AsymmetricKey, groupId, null);
        }
    }
}
