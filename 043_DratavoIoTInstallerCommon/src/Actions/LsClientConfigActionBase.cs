/*
 * Template for pointing a service's logging client at the log service. The base builds the https
 * address and resolves the file through the container. Subclasses decide which file holds the
 * setting and how to edit it.
 */
#nullable enable
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Installer.Common.Configuration;
using System;
using Dratavo.IoT.Common.HostAccess;

namespace Dratavo.IoT.Installer.Common.Actions;

public abstract class LsClientConfigActionBase
{
    protected ProductVersion Version { get; init; }

    public LsClientConfigActionBase(ProductVersion version)
    {
        Version = version;
    }

    public void UpdateLogggingServiceAddressInConfigFile(InstallerConfigs installerConfigs, ServiceConfig config, FileContainer container)
    {
        string logServiceAddressString = $"https://{config.LogServiceIp}:{config.LogServicePort}";

        string lsConfigFilePath = container.ResolvePath(GetEffectiveLoggerConfigPath(installerConfigs, config));

        // A null or empty resolved path skips the update.
        if (!String.IsNullOrEmpty(lsConfigFilePath))
        {
            UpdateLsClientConfig(lsConfigFilePath, logServiceAddressString);
        }
    }

    protected abstract void UpdateLsClientConfig(string configFileName, string newValue);

    protected abstract string GetEffectiveLoggerConfigPath(InstallerConfigs installerConfigs, ServiceConfig config);
}
