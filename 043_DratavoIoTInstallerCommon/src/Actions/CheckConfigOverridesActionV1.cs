/*
 * Before a restore, moves specific keys for MS and LS from ConfigInDbOverrides into
 * ConfigOverrides, but only for a service that is present in ServiceConfigs and marked for
 * install.
 */
#nullable enable
using Dratavo.IoT.Common.Installer;

namespace Dratavo.IoT.Installer.Common.Actions;

public class CheckConfigOverridesActionV1 : CheckConfigOverridesActionBase
{
    public override void CheckConfigOverridesBeforeRestore(InstallerConfigs installerConfigs)
    {
        // A missing entry or Install set to false skips that service, so none of its keys move.
        if (installerConfigs.ServiceConfigs.TryGetValue(ServiceNamesEnum.MS, out var msConfig) && msConfig.Install)
        {
            MoveConfigOverrideIfNeeded("loggingServiceAddress", msConfig.ConfigInDbOverrides, msConfig.ConfigOverrides);
        }
        if (installerConfigs.ServiceConfigs.TryGetValue(ServiceNamesEnum.LS, out var lsConfig) && lsConfig.Install)
        {
            MoveConfigOverrideIfNeeded("hostaddress", lsConfig.ConfigInDbOverrides, lsConfig.ConfigOverrides);
            MoveConfigOverrideIfNeeded("ls_listen_port", lsConfig.ConfigInDbOverrides, lsConfig.ConfigOverrides);
        }
    }
}
