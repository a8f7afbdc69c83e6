using Dratavo.IoT.ManagementServer.Services.ClusterOrchestration;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Component Runner controls when the server is in boss mode or not.
/// </summary>
public interface IClusterComponentRunner
{
    /// <summary>
    /// Called when the node enters standby mode.
    /// </summary>
    Task StandbyModeActivatedAsync();

    Task BossModeActivatedAsync();

    Task BossModeDeactivatedAsync();

    /// <summary>
    /// Applies the action sent in an orchestration response.
    /// </summary>
    Task ReloadAsync(OrchestrationResponseAction responseAction);

    /// <summary>
    /// With onlyValidate set the overrides are checked without being applied;
    /// acceptWithoutValidation lets them pass without the check.
    /// </summary>
    ComponentAppSettingUpdateResult ValidateAndApplyAppConfigs(Dictionary<string, string> newConfigOverrides, bool onlyValidate, bool acceptWithoutValidation);

    /// <summary>
    /// Returns the settings read from the file that are shared with the rest of the cluster.
    /// </summary>
    Dictionary<string, string> GetAppSettingsFromFileToSyncWithCluster();

    Task ApplyLatestCertificatesFromDbAsync();
}
