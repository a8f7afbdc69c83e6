/*
 * Marks a named configuration section as protected by the provider registered under the name
 * ConfigurationCryptoProvider.
 */
using System;
using System.Configuration;

namespace Dratavo.CloudLink.Common.Config
{
    public class EncryptSectionHandler : Common.Config.IEncryptSectionHandler
    {
        private readonly IAppConfig _appConfig;
        
        public EncryptSectionHandler(IAppConfig appConfig)
        {
            _appConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
        }

        public void ProtectSection<T>(string sectionName) where T: ConfigurationSection
        {
            // A null section from FindSection throws NullReferenceException here. The protection
            // reaches disk only when the configuration is saved.
            _appConfig.FindSection<T>(sectionName)
                .SectionInformation.ProtectSection(typeof(ConfigurationCryptoProvider).Name);
        }
    }
}
