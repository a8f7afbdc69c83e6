/*
 * Before a restore, shifts chosen keys of the SOTICONNECTLS service from its ConfigInDbOverrides
 * into its ConfigOverrides, using the base helper, which copies a present value over any existing
 * one and then removes it from the source. Nothing moves unless that service is in ServiceConfigs
 * and marked for install.
 */
using Dratavo.Connect.Common.Installer;

namespace Dratavo.Connect.Installer.Common.Actions
{
    public class CheckConfigOverridesActionV1 : CheckConfigOverridesActionBase
    {
        public override void CheckConfigOverridesBeforeRestore(InstallerConfigs installerConfigs)
        {
            //move "loggingServiceAddress" 
            //from ServiceConfigs[ServiceNamesEnum.SOTICONNECTLS].ConfigInDbOverrides
            //to ServiceConfigs[ServiceNamesEnum.SOTICONNECTLS].ConfigOverrides
            if (installerConfigs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTLS, out var loggingServiceConfig) && loggingServiceConfig.Install)
            {
                MoveConfigOverrideIfNeeded("loggingServiceAddress", loggingServiceConfig.ConfigInDbOverrides, loggingServiceConfig.ConfigOverrides);
            }

            //move "hostaddress"
            //from ServiceConfigs[ServiceNamesEnum.SOTICONNECTLS].ConfigInDbOverrides
            //to ServiceConfigs[ServiceNamesEnum.SOTICONNECTLS].ConfigOverrides
            if (installerConfigs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTLS, out var logShippingServiceConfig) && logShippingServiceConfig.Install)
            {
                MoveConfigOverrideIfNeeded("hostaddress", logShippingServiceConfig.ConfigInDbOverrides, logShippingServiceConfig.ConfigOverrides);
                // The ls_listen_port key moves in the same block. A key missing from
                // ConfigInDbOverrides leaves both dictionaries unchanged.
                MoveConfigOverrideIfNeeded("ls_listen_port", logShippingServiceConfig.ConfigInDbOverrides, logShippingServiceConfig.ConfigOverrides);
            }
        }
    }
}
