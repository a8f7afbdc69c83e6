using System.Configuration;

namespace Dratavo.CloudLink.Common.Config
{
    /// <summary>
    /// Reads the sections of the running program's configuration through ConfigurationManager.
    /// </summary>
    public sealed class ConfigurationManagerReader : IAppConfigReader
    {
        public T FindSection<T>(string sectionName) where T : ConfigurationSection => (T)ConfigurationManager.GetSection(sectionName);
    }
}
