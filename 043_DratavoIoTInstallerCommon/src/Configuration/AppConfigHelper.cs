/*
 * Reads and writes application settings in an installer's service configuration files, which may
 * be JSON appsettings files, .exe configuration files or plain XML config files. The file
 * extension chooses the route: JSON goes through JsonConfig under the "AppSettings" section, a
 * path ending in ".exe" goes through ConfigurationManager, and any other path is treated as an XML
 * file of "add" elements. GetAppConfigPath picks which file a service uses, and it can flag an
 * XML-to-JSON migration on the config as a side effect. The key sets list which setting names are
 * carried over when settings are overwritten, compared without regard to case.
 */
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using Serilog;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
namespace Dratavo.IoT.Installer.Common.Configuration;

public static class AppConfigHelper
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// The list migrated to config file to avoid double encryption - line 420 InstallerEncryptor litteral in Installer.cs.
    /// </summary>
    public static readonly HashSet<string> SettingsMsStoresInFile = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "webServerRoot",
        "dbHistoryName",
        "dbDtdName",
        "dbInstallerName",
        "dbLoggingName",
        "dbAuditName",
        "dbServerName",
        "dbName",
        "dbUserId",
        "dbPasswordSecured",
        "useWindowsIntegratedSecurity",
        "encryptionKeySecured",
        "encryptionCertificateFileName"
    };

    /// <summary>
    /// Each read builds a new set, so a caller may change it without affecting later reads. It
    /// merges the 12 names listed here with the 13 from SettingsMsStoresInFile, giving 25 names
    /// with no overlap. The inner set uses the default comparer, but the final ToHashSet makes
    /// lookups ignore case.
    /// </summary>
    public static HashSet<string> SettingsToOverwrite =>
        new HashSet<string>
            {
                //Global config
                "componentId",
                //MS EC certs, cert passwords
                "cert",
                "certPasswordSecured",
                //MS Communication certs
                "cacert",
                "caCertPasswordSecured",
                //PAs
                "overridePaName",
                "pa_connectTo_ms_ip",
                "pa_connectTo_ms_port",
                //Windows PA
                "tenant_id",
                "whr_url",
                "whrCert",
                "whrCertPasswordSecured"
            }
            .Concat(SettingsMsStoresInFile)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

    public static string ExtractSettingFromConfigFile(string appConfigPath, string settingKey)
    {
        // Convenience overload that returns the raw string, or null when the key is absent.
        return ExtractSettingFromConfigFile<string>(appConfigPath, settingKey);
    }

    /// <summary>
    /// JSON is tried first. A null or default result falls back to XML only for non-JSON paths; an .exe path
    /// goes through ConfigurationManager, and any other path is read as plain XML "add" elements.
    /// </summary>
    public static T ExtractSettingFromConfigFile<T>(string appConfigPath, string settingKey)
        where T : IConvertible
    {
        var jsonConfig = new JsonConfig(Log);
        var result = jsonConfig.ExtractSettingFromJsonFile<T>(appConfigPath, settingKey, "AppSettings");
        // A value equal to default(T) counts as not found. For example, with T = int, a stored 0
        // read from a ".config" path falls through to the XML lookup, while on a JSON path the 0
        // is returned as is.
        if (!EqualityComparer<T>.Default.Equals(result, default(T)) || appConfigPath.EndsWith("json", StringComparison.InvariantCultureIgnoreCase))
        {
            return result;
        }
        string value = null;
        if (!appConfigPath.EndsWith(".exe"))
        {
            // Takes the first "add" element anywhere in the document whose key attribute matches
            // exactly, including case. A missing element or a missing value attribute gives null.
            value = XDocument.Load(appConfigPath)
                .Descendants("add").FirstOrDefault(element => (string)element.Attribute("key") == settingKey)?.Attribute("value")?.Value;
        }
        else
        {
            // Opens the configuration that belongs to the executable at this path, not the path
            // itself.
            value = ConfigurationManager.OpenExeConfiguration(appConfigPath).AppSettings?.Settings[settingKey]?.Value;
        }
        if (value == null)
        {
            return default(T);
        }
        // Converts with the invariant culture, so a value such as "1.5" parses the same way on any
        // machine locale. A text that cannot be converted throws.
        return (T)Convert.ChangeType((object)value, typeof(T), (IFormatProvider)CultureInfo.InvariantCulture);
    }

    public static string GetAppConfigPath(ServiceConfig config)
    {
        string appConfigPath = null;
        // Without a JSON config, the service always uses its XML app config path.
        if (!config.HasJsonConfig)
        {
            appConfigPath = Paths.GetPathForAppConfig(config.AppSettingsDestinationPath);
        }
        else
        {
            // If there is only config xml (Management Services case)
            if (File.Exists(Paths.GetPathForAppConfig(config.AppSettingsDestinationPath)) &&
                !File.Exists(Paths.GetPathForAppConfigJson(config.AppSettingsDestinationPath)))
            {
                // Sets the migration flag on the passed config, so callers see that the XML
                // settings still have to be moved to JSON.
                config.ConfigMigrationInfo.MigrateProgramDataAppSettingsFromXmlToJson = true;
                appConfigPath = Paths.GetPathForAppConfig(config.AppSettingsDestinationPath);
            }
            else
            {
                appConfigPath = Paths.GetPathForAppConfigJson(config.AppSettingsDestinationPath);
            }
        }

        return appConfigPath;
    }

    public static void UpdateAppSettingsConfig(string appConfigPath, Dictionary<string, string> configOverrides, List<string> configKeysToRemove = null, bool useXElements = false)
    {
        // An empty override set returns before anything is touched, so configKeysToRemove are not
        // deleted in that case either.
        if (!configOverrides.Any())
        {
            return;
        }
        Log.Info($"updating {appConfigPath} ...");

        if (appConfigPath.EndsWith("json", StringComparison.OrdinalIgnoreCase))
        {
            // Uses a Serilog logger scoped to JsonConfig rather than this class's Log field.
            var jsonConfig = new JsonConfig(Serilog.Log.ForContext<JsonConfig>().Wrap());
            jsonConfig.UpdateJsonConfigFile(appConfigPath, configOverrides, "AppSettings");
            //Delete from MS appsettings
            if (configKeysToRemove != null)
            {
                // Key removal happens only on the JSON route. The XML routes ignore
                // configKeysToRemove.
                foreach (string config in configKeysToRemove)
                {
                    jsonConfig.DeleteJsonConfigValue(appConfigPath, config, "AppSettings");
                }
            }
        }
        else
        {
            if (useXElements)
            {
                UpdateXmlConfigFileUseXElements(appConfigPath, configOverrides);
            }
            else
            {
                UpdateXmlConfigFile(appConfigPath, configOverrides);
            }
        }
    }

    private static void UpdateXmlConfigFile(string appConfigPath, Dictionary<string, string> configOverrides)
    {
        System.Configuration.Configuration configFile;
        try
        {
            // For an ".exe" path, ConfigurationManager opens that executable's own configuration
            // file. Any other path is mapped so that the given file itself is opened.
            configFile = appConfigPath.EndsWith(".exe")
                ? ConfigurationManager.OpenExeConfiguration(appConfigPath)
                : ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = appConfigPath }, ConfigurationUserLevel.None);
        }
        catch (Exception exception)
        {
            Log.Error($"Can not open exe config by the path: {appConfigPath}", exception);
            throw;
        }

        foreach (var (key, newValue) in configOverrides)
        {
            Log.Debug($"  {key} = {newValue}");
            try
            {
                // Only keys that already exist in the file can be set. An absent key makes the
                // indexer give null, and assigning Value to it throws.
                configFile.AppSettings.Settings[key].Value = newValue;
            }
            catch (Exception ex)
            {
                Log.Error($"Invalid key value pair in ConfigOverride: {key} = {newValue}");
                // Rethrows as a plain Exception that keeps only the message, not the stack or the
                // inner exception. Because Save comes after the loop, no override is written when
                // any key fails.
                throw new Exception(ex.Message);
            }
        }

        configFile.Save();
    }

    private static void UpdateXmlConfigFileUseXElements(string appConfigPath, Dictionary<string, string> configOverrides)
    {
        XDocument configFile;
        try
        {
            configFile = XDocument.Load(appConfigPath);
        }
        catch (Exception exception)
        {
            Log.Error($"Can not open exe config by the path: {appConfigPath}", exception);
            throw;
        }

        foreach (var (key, newValue) in configOverrides)
        {
            Log.Debug($"  {key} = {newValue}");
            try
            {
                // Sets the first matching "add" element found anywhere in the document. A key with
                // no element, or an element with no value attribute, throws and is rethrown below.
                configFile.Descendants("add").FirstOrDefault(element => (string)element.Attribute("key") == key).Attribute("value").Value = newValue;
            }
            catch (Exception ex)
            {
                Log.Error($"Invalid key value pair in ConfigOverride: {key} = {newValue}");
                throw new Exception(ex.Message);
            }
        }

        // Writes the whole document back to the same path, and only after every override has
        // succeeded.
        configFile.Save(appConfigPath);
    }

}
