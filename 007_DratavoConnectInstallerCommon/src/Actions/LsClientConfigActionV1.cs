/*
 * Handles the logging-service client config for Connect versions before 2024.1.0. It finds
 * log4net.config from the install directory and the service's app-settings copy path, then
 * rewrites that file's logging appender address.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Installer.Common;

namespace Dratavo.Connect.Installer.Common.Actions;

public class LsClientConfigActionV1 : LsClientConfigActionBase
{
    public LsClientConfigActionV1(ProductVersion version) : base(version) {}

    protected override void UpdateLsClientConfig(string configFileName, string newValue)
    {
        CustomAppConfigurator.UpdateLoggingAppenderAddress(configFileName, newValue);
    }

    protected override string GetEffectiveLoggerConfigPath(InstallerConfigs installerConfigs, ServiceConfig config)
    {
        // The versioned relative path is always built for 2024.0.0, whatever version this action
        // was given. Only its directory part is kept.
        string relativeLog4NetPath = Path.GetDirectoryName(
            InstallerHelper.BuildVersionedRelativePathExePath(config.AppSettingsCopyPath, VersionOrder.V2024_0_0)
        )!;

        return Path.Combine(installerConfigs.InstallDir, relativeLog4NetPath, "log4net.config");
    }
}
