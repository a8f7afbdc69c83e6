/*
 * Holds two logging-service client config variants. V2 rewrites the appender address in a
 * log4net.config that sits next to the app config JSON. V3 rewrites a logging service sink address
 * inside that JSON file itself. Both find their file from the service's app-settings destination
 * path, not from the install directory.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Installer.Common;

namespace Dratavo.Connect.Installer.Common.Actions;

public class LsClientConfigActionV2 : LsClientConfigActionBase
{
    public LsClientConfigActionV2(ProductVersion version) : base(version) {}

    protected override void UpdateLsClientConfig(string configFileName, string newValue)
    {
        CustomAppConfigurator.UpdateLoggingAppenderAddress(configFileName, newValue);
    }

    protected override string GetEffectiveLoggerConfigPath(InstallerConfigs installerConfigs, ServiceConfig config)
    {
        // The JSON path serves only to give the folder; log4net.config is expected in that same
        // folder.
        return Path.Combine(
            Path.GetDirectoryName(Paths.GetPathForAppConfigJson(config.AppSettingsDestinationPath))!, "log4net.config");
    }
}

public class LsClientConfigActionV3 : LsClientConfigActionBase
{
    public LsClientConfigActionV3(ProductVersion version) : base(version) { }
    
    protected override string GetEffectiveLoggerConfigPath(InstallerConfigs installerConfigs, ServiceConfig config)
    {
        // From this version on, the JSON config is the logger config, so no separate file name is
        // appended.
        return Paths.GetPathForAppConfigJson(config.AppSettingsDestinationPath);
    }

    protected override void UpdateLsClientConfig(string configFileName, string newValue)
    {
        CustomAppConfigurator.UpdateLoggingServiceSinkAddress(configFileName, newValue);
    }
}
