/*
 * Adds writing to the section reader: replacing a named section and saving the configuration.
 */
using System.Configuration;
using Dratavo.CloudLinkAgent.NetCore.AppConfig;

namespace Dratavo.CloudLink.Common.Config
{
    public interface IAppConfig : IAppConfigReader
    {
        void SetSection<T>(T section) where T : ConfigurationSection, INamed;

        void Save();
    }
}
