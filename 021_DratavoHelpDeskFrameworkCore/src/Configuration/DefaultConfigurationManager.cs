namespace Dratavo.HelpDesk.Framework.Core.Configuration
{
    using System.Configuration;

    /// <summary>
    /// Reads the application's own configuration file through <see cref="ConfigurationManager"/>.
    /// </summary>
    public class DefaultConfigurationManager : IConfigurationManager
    {
        public object GetSection(string sectionName)
        {
            return ConfigurationManager.GetSection(sectionName);
        }

        public T GetSection<T>(string sectionName) where T : class
        {
            return (T)ConfigurationManager.GetSection(sectionName);
        }

        /// <summary>
        /// A missing connection string is a configuration error, reported with its name.
        /// </summary>
        public string GetConnectionString(string name)
        {
            var setting = ConfigurationManager.ConnectionStrings[name];
            if (setting == null)
            {
                throw new ConfigurationErrorsException("Connection string '" + name + "' is not configured.");
            }

            return setting.ConnectionString;
        }
    }
}
