using Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services;
/// <summary>
/// Runs one component through the cluster role changes: standby, becoming boss, and leaving the
/// boss role.
/// </summary>
public interface IClusterComponentRunner
{
    Task StandbyModeActivatedAsync();

    Task BossModeActivatedAsync();

    Task BossModeDeactivatedAsync();

    /// <summary>
    /// Calls back to the initial implementation of the Component to allow fast exchanges between components in orchestration messages
    /// </summary>
    Task ReloadAsync(OrchestrationResponseAction responseAction);

    /// <summary>
    /// Passing onlyValidate = true checks the overrides without applying them, while
    /// acceptWithoutValidation applies them without checking.
    /// </summary>
    ComponentAppSettingUpdateResult ValidateAndApplyAppConfigs(Dictionary<string, string> newConfigOverrides, bool onlyValidate, bool acceptWithoutValidation);
    
    /// <summary>
    /// Returns the settings read from this instance's file that are to be shared with the rest of
    /// the cluster.
    /// </summary>
    Dictionary<string, string> GetAppSettingsFromFileToSyncWithCluster();

    /// <summary>
    /// Applies latest certificates from DB
    /// </summary>
    Task ApplyLatestCertificatesFromDbAsync();
}
