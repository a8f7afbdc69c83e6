/*
 * Oldest layout: the logger config is log4net.config beside the executable path built under
 * InstallDir, and its address is rewritten with the logging appender updater.
 */
#nullable enable
using System.IO;
using Dratavo.IoT.Common;

namespace Dratavo.IoT.Installer.Common.Actions;

public class LsClientConfigActionV1 : LsClientConfigActionBase
{
    public LsClientConfigActionV1(ProductVersion version) : base(version)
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
        // The versioned path is always built for 2024.0.0, not for the Version property.
        var appSettingsDirectory = Path.GetDirectoryName(InstallerHelper.BuildVersionedRelativePathExePath(config.AppSettingsCopyPath, VersionOrder.V2024_0_0));
        return Path.Combine(installerConfigs.InstallDir, appSettingsDirectory, "log4net.config");
    }
}
