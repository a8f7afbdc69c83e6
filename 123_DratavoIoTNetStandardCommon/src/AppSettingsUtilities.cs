/*
 * Points the application's appSettings section at an external file, and writes key/value pairs
 * into a JSON settings file under an "AppSettings" section. Loading failures are logged and
 * swallowed, and updates report success as a bool.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using log4net;
using Dratavo.IoT.NetStandardCommon.Json;
using Dratavo.IoT.NetStandardCommon.LocalSettings;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.NetStandardCommon
{
    public static class AppSettingsUtilities
    {
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void LoadExternalAppSettings(string componentType)
        {
            try
            {
                // componentType is used only in the error message; it does not affect which path
                // is loaded.
                var externalSettingsFile = Paths.GetPathForAppConfig(null);
                LoadFromCustomPath(externalSettingsFile);
            }
            catch (Exception e)
            {
                Log.Error($"Exception in loading the App settings for component type {componentType} {e}");
            }
        }

        public static void LoadFromCustomPath(string path)
        {
            Log.Info($"External config file to be loaded from {path}");
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // This rewrites the executable's own config file on disk to reference the external
            // file. RefreshSection then drops the cached section, so the next AppSettings read
            // sees the new values. Exceptions from this method propagate to the caller.
            configuration.AppSettings.File = path;
            configuration.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        public static bool TryUpdateCustomAppConfigData(Dictionary<string, string> configDictionary, string component = null)
        {
            // A null dictionary throws here, before the try block, so it is not turned into a
            // false return.
            Log.Info($"Updating {configDictionary.Count} App config key value pair");
            try
            {
                var configHelper = new JsonConfig(Log.Wrap());
                configHelper.UpdateJsonConfigFileInProgramData(component, configDictionary, "AppSettings");
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Exception in updating App config with exception " + e.Message);
                return false;
            }
        }
    }
}
