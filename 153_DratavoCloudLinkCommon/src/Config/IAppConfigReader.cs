/*
 * Read-only access to typed configuration sections, looked up by section name.
 */
using System.Configuration;

namespace Dratavo.CloudLink.Common.Config
{
    public interface IAppConfigReader
    {
        T FindSection<T>(string sectionName) where T : ConfigurationSection;
    }
}
