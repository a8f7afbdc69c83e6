using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using Serilog;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Installer.Common.Configuration
{
    /// <summary>Helper for extracting and updating settings, from/into the appsettings config along with the json config.</summary>
    public static class AppConfigHelper
    {
        /// <summary>
        /// List of settings that should be overwritten after any services update by the installer.
        /// This must match the list of all settings that are in the installer configuration 
        /// and if required additional new things can also be added here.
        /// </summary>
        public static HashSet<string> SettingsToOverwrite => new HashSet<string>
        {
            // installer
            "componentId",
            //ssl
            "cert",
            "certPasswordSecured",
            "cacert",
            "caCertPasswordSecured",
            "overridePaName",
            //connect to/to-be-configured
            "pa_connectTo_ms_ip",
            "pa_connectTo_ms_port",
            "tenant_id",
            "whr_url",
            "whrCert",
            "whrCertPasswordSecured",
        }.Concat(SettingsMsStoresInFile).ToHashSet(StringComparer.OrdinalIgnoreCase);

        /// <summary>Setting keys for config settings in MS and FS that should not be migrated into FS or MS db configuration tables.</summary>
        public static readonly HashSet<string> SettingsMsStoresInFile = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "webServerRoot", // installation path
            "dbHistoryName", // schema
            "dbDtdName", // schema
            "dbInstallerName", // schema
            "dbLoggingName", // schema
            "dbAuditName", // schema
            "dbServerName", //installed server
            "dbName", //installed database
            "dbUserId", //provided user
            "dbPasswordSecured", // provided password
            "useWindowsIntegratedSecurity", // provided db info
            "encryptionKeySecured",
            "encryptionCertificateFileName",
        };

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(
            MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Extracts an [<paramref name="settingKey"/>] value from a specific [<paramref name="appConfigPath"/>] app config file
        /// </summary>
        /// <param name="appConfigPath">a path to any app config file</param>
        /// <param name="settingKey">a single key to extract from appSettings section</param>
        /// <returns>found value for a key or null if no such key found</returns>
        public static string ExtractSettingFromConfigFile(string appConfigPath, string settingKey)
        {
            return ExtractSettingFromConfigFile<string>(appConfigPath, settingKey);
        }

        /// <summary>
        /// Extracts an [<paramref name="settingKey" /> ] value of type <typeparamref name="T" /> from a specific
        /// [<paramref name="appConfigPath" />] app config file
        /// </summary>
        /// <typeparam name="T">type of setting value</typeparam>
        /// <param name="appConfigPath">a path to any app config file</param>
        /// <param name="settingKey">a single key to extract from appSettings section</param>
        /// <returns>found value for a key or null if no such key found</returns>
        public static T ExtractSettingFromConfigFile<T>(string appConfigPath, string settingKey) where T : IConvertible
        {
            var valueFromJson = new JsonConfig(Log).ExtractSettingFromJsonFile<T>(appConfigPath, settingKey, "AppSettings");
            // A non-null JSON value wins outright. A path ending in "json" also returns here even
            // when the key is missing, so a JSON file is never parsed as XML.
            if (!EqualityComparer<T>.Default.Equals(valueFromJson, default(T)!) || appConfigPath.EndsWith("json", StringComparison.InvariantCultureIgnoreCase)) return valueFromJson;

            string? value = null;

            // Plain XML files are read directly. Only an .exe path goes through
            // ConfigurationManager, which resolves the matching .exe.config next to it.
            if (!appConfigPath.EndsWith(".exe"))
            {
                var xmlDoc = XDocument.Load(appConfigPath);

                // The key is placed inside the XPath literal unescaped, so the key must not
                // contain a single quote. The first matching add element anywhere in the document
                // is used, not only one under appSettings.
                var setting = xmlDoc.XPathSelectElement($"//add[@key='{settingKey}']");
                value = setting?.Attribute("value")?.Value;
            }
            else
            {
                var appExeConfig = ConfigurationManager.OpenExeConfiguration(appConfigPath);
                value = appExeConfig.AppSettings?.Settings[settingKey]?.Value;
            }

            // A missing key gives default(T), which is null only for reference types; for int the
            // caller gets 0 and cannot tell it from a stored "0".
            if (value == null) return default;

            // Ensure a proper culture and value
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns app configuration file path for a given service.
        /// Handles both _web.config and Dratavo.*.exe.config.
        /// </summary>
        /// <param name="config">active service configuration to update</param>
        /// <returns>a path to application configuration file</returns>
        public static string? GetAppConfigPath(ServiceConfig config)
        {
            string? configPath = null;
            // Services without JSON support always use the XML path.
            if (!config.HasJsonConfig)
            {
                configPath = LocalSettings.Paths.GetPathForAppConfig(config.AppSettingsDestinationPath);
            }
            else if (File.Exists(LocalSettings.Paths.GetPathForAppConfig(config.AppSettingsDestinationPath)) &&
                !File.Exists(LocalSettings.Paths.GetPathForAppConfigJson(config.AppSettingsDestinationPath)))
            {
                config.ConfigMigrationInfo.MigrateProgramDataAppSettingsFromXmlToJson = true;
                configPath = LocalSettings.Paths.GetPathForAppConfig(config.AppSettingsDestinationPath);
            }
            else
            {
                configPath = LocalSettings.Paths.GetPathForAppConfigJson(config.AppSettingsDestinationPath);
            }
            return configPath;
        }

        /// <summary>
        /// Updates the application configuration file with the provided key-value pairs.
        /// Supports both JSON and exe.config files.
        /// </summary>
        /// <param name="appConfigPath">active service configuration file path</param>
        /// <param name="configOverrides">a collection of new configuration overrides</param>
        /// <param name="configKeysToRemove">configuration keys to remove</param>
        /// <param name="useXElements">otherwise uses json builder to keep the same original sequence of settings</param>
        public static void UpdateAppSettingsConfig(string appConfigPath, Dictionary<String, String> configOverrides,
            List<String>? configKeysToRemove = null, bool useXElements = false)
        {
            // An empty override set writes nothing, so keys listed for removal are not deleted
            // either.
            if (!configOverrides.Any()) return;

            Log.Info($"updating {appConfigPath} ...");

            if (appConfigPath.EndsWith("json", StringComparison.OrdinalIgnoreCase))
            {
                var jsonReader = new JsonConfig(Serilog.Log.ForContext<JsonConfig>().Wrap());
                // Overrides are applied before the removals, so a key present in both lists ends
                // up deleted.
                jsonReader.UpdateJsonConfigFile(appConfigPath, configOverrides, "AppSettings");
                if (configKeysToRemove != null)
                {
                    foreach (var key in configKeysToRemove)
                    {
                        jsonReader.DeleteJsonConfigValue(appConfigPath, key, "AppSettings");
                    }
                }
                return;
            }
            if (useXElements)
            {
                UpdateXmlConfigFileUseXElements(appConfigPath, configOverrides);
                return;
            }
            UpdateXmlConfigFile(appConfigPath, configOverrides);
        }

        /// <summary>
        /// Every override key must already exist in appSettings. The Settings indexer yields null
        /// for an unknown key, the assignment then throws, and the file is never saved, so nothing
        /// partial is written.
        /// </summary>
        private static void UpdateXmlConfigFile(string appConfigPath, Dictionary<string, string> configOverrides)
        {
            System.Configuration.Configuration configExe;
            try
            {
                configExe = appConfigPath.EndsWith(".exe")
                    ? ConfigurationManager.OpenExeConfiguration(appConfigPath)
                    : ConfigurationManager.OpenMappedExeConfiguration(
                        new ExeConfigurationFileMap { ExeConfigFilename = appConfigPath }, ConfigurationUserLevel.None);
            }
            catch (Exception ex)
            {
                Log.Error($"Can not open exe config by the path: {appConfigPath}", ex);
                throw;
            }

            foreach (var pair in configOverrides)
            {
                Log.Debug("  " + pair.Key + " = " + pair.Value);
                try
                {
                    configExe.AppSettings.Settings[pair.Key].Value = pair.Value;
                }
                catch (Exception ex)
                {
                    Log.Error($"Invalid key value pair in ConfigOverride: {pair.Key} = {pair.Value}");
                    // The rethrow keeps only the message; the original type and stack trace are
                    // lost.
                    throw new Exception(ex.Message);
                }
            }
            // The save happens once after all values are set, so a bad key anywhere discards every
            // change.
            configExe.Save();
        }

        /// <summary>
        /// Editing through XDocument leaves the rest of the file untouched, rather than letting
        /// ConfigurationManager re-serialize it. Keys still must exist with a value attribute, or a
        /// null dereference aborts before the save.
        /// </summary>
        private static void UpdateXmlConfigFileUseXElements(string appConfigPath, Dictionary<string, string> configOverrides)
        {
            XDocument xmlDoc;
            try { xmlDoc = XDocument.Load(appConfigPath); }
            catch (Exception ex)
            {
                Log.Error($"Can not open exe config by the path: {appConfigPath}", ex);
                throw;
            }

            foreach (var pair in configOverrides)
            {
                Log.Debug("  " + pair.Key + " = " + pair.Value);
                try
                {
                    // This uses the same unescaped XPath lookup as the reader, so the first add
                    // element with that key anywhere in the file is the one changed.
                    var setting = xmlDoc.XPathSelectElement($"//add[@key='{pair.Key}']");
                    setting.Attribute("value").Value = pair.Value;
                }
                catch (Exception ex)
                {
                    Log.Error($"Invalid key value pair in ConfigOverride: {pair.Key} = {pair.Value}");
                    throw new Exception(ex.Message);
                }
            }
            xmlDoc.Save(appConfigPath);
        }
    }
}
