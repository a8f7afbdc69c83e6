/*
 * Newest layout: there is no separate logger file, and the log service address is written into the
 * app settings JSON itself through the sink updater rather than the appender one.
 */
#nullable enable
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.LocalSettings;

namespace Dratavo.IoT.Installer.Common.Actions;

public class LsClientConfigActionV3 : LsClientConfigActionBase
{
    public LsClientConfigActionV3(ProductVersion version) : base(version)
    {
    }

    protected override string GetEffectiveLoggerConfigPath(InstallerConfigs installerConfigs, ServiceConfig config)
    {
        var appSettingsPath = config.AppSettingsDestinationPath;
        // The returned path is the JSON file itself, not its directory.
        return Paths.GetPathForAppConfigJson(appSettingsPath);
    }

    protected override void UpdateLsClientConfig(string configFileName, string newValue)
    {
        CustomAppConfigurator.UpdateLoggingServiceSinkAddress(
                        configFileName,
                        newValue);
    }
}
