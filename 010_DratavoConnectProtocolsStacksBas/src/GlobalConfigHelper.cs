using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    /// <summary>
    /// Global config helper class for setting and reading AppSettings.
    /// </summary>
    public class GlobalConfigHelper
    {
        private bool Initialized { get; set; }
        private string AppConfigPath { get; set; }
        private bool UseJsonConfig { get; set; }

        /// <summary>
        /// The configuration root Read from the config file.
        /// </summary>
        private IConfigurationRoot ConfigurationFromFile { get; set; }
        private JsonConfig JsonConfig { get; } = new JsonConfig(GlobalLogManager.CreateLogWrapper<JsonConfig>());
        /// <summary>
        /// The constructor is private, so Instance is the only instance.
        /// </summary>
        private GlobalConfigHelper() { }

        #region Static Methods
        /// <summary>
        /// Gets the singleton Instance of this class.
        /// </summary>
        public static GlobalConfigHelper Instance { get; } = new();

        /// <summary>
        /// Initializes this class to enable reading and writing of config values.
        /// This method must be called before reading and writing config values.
        /// </summary>
        /// <param name="configurationFromFile">The readable config values.</param>
        /// <param name="appConfigPath">The path in string format to the appsettings.json.</param>
        /// <param name="useJsonConfig">Determines if this class is allowed to write config values to a json file.</param>
        public static void Initialize(IConfigurationRoot configurationFromFile, string appConfigPath, bool useJsonConfig)
        {
            // This may be called again, and each call replaces all four values. Every other member
            // throws until it has run once.
            Instance.Initialized = true;
            Instance.ConfigurationFromFile = configurationFromFile;
            Instance.AppConfigPath = appConfigPath;
            Instance.UseJsonConfig = useJsonConfig;
        }
        #endregion

        /// <summary>
        /// Get a value for a key as a specified type.
        /// </summary>
        /// <typeparam name="T">The type of implicit conversion for this value.</typeparam>
        /// <param name="key">The key to the value.</param>
        public T GetConfigValue<T>(string key)
        {
            ThrowIfNotInitialized();

            // Only the JSON mode is supported. When useJsonConfig was false, get, set and delete
            // all throw NotImplementedException.
            if (UseJsonConfig)
            {
                // Keys are read from the "AppSettings" section. A missing key gives default(T),
                // and a value that cannot convert to T makes GetValue throw
                // InvalidOperationException.
                var section = ConfigurationFromFile.GetSection("AppSettings");
                return section.GetValue<T>(key);
            }

            throw new NotImplementedException("XML support in global config helper has not been implemented");
        }

        /// <summary>
        /// Set a value for a key or multiple key value pairs. 
        /// </summary>
        /// <param name="keyValuePairs">Containing key value pairs to set.</param>
        public void SetConfigValues(Dictionary<string, string> keyValuePairs)
        {
            ThrowIfNotInitialized();

            if (UseJsonConfig)
            {
                // The file is written first and the root reloaded after, so it re-reads its
                // sources once the write is done. Keys go under "AppSettings", where
                // GetConfigValue reads them.
                JsonConfig.UpdateJsonConfigFile(AppConfigPath, keyValuePairs, "AppSettings");
                ConfigurationFromFile.Reload();
                return;
            }

            throw new NotImplementedException("XML support in global config helper has not been implemented");
        }

        /// <summary>
        /// Delete the value for a key.
        /// </summary>
        /// <param name="key">the key to the value.</param>
        public void DeleteConfigValue(string key)
        {
            ThrowIfNotInitialized();

            if (UseJsonConfig)
            {
                // This follows the same order as SetConfigValues: delete from the file, then
                // reload.
                JsonConfig.DeleteJsonConfigValue(AppConfigPath, key, "AppSettings");
                ConfigurationFromFile.Reload();
            }
            else
            {
                throw new NotImplementedException("XML support in global config helper has not been implemented");
            }
        }

        /// <summary>
        /// Throws an exception if this class has not been initialized and is not safe to use yet.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when this class is not initialized.</exception>
        public void ThrowIfNotInitialized()
        {
            if (!Initialized)
            {
                throw new InvalidOperationException($"Global config helper has not been initialized");
            }
        }
    }
}
