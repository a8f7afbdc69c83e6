/*
 * Middle layout: log4net.config is taken from the same directory as the service's app settings
 * JSON, and its logging appender address is rewritten there.
 */
#nullable enable
using System.IO;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.LocalSettings;

namespace Dratavo.IoT.Installer.Common.Actions;

public class LsClientConfigActionV2 : LsClientConfigActionBase
{
    public LsClientConfigActionV2(ProductVersion version) : base(version)
    {
    }

    protected override void UpdateLsClientConfig(string configFileName, string newValue)
    {
        CustomAppConfigurator.UpdateLoggingAppenderAddress(
                    configFileName,
                    newValue);
    }

    protected override string GetEffectiveLoggerConfigPath(InstallerConfigs installerConfigs, ServiceConfig config)
    {
        var appSettingsPath = config.AppSettingsDestinationPath;
        var appSettingsDirectory = Path.GetDirectoryName(Paths.GetPathForAppConfigJson(appSettingsPath));
        // Unlike V1, InstallDir is not prefixed; the directory comes straight from
        // AppSettingsDestinationPath, and the base class then resolves the result through the
        // container.
        return Path.Combine(appSettingsDirectory, "log4net.config");
    }
}
