/*
 * Holds the outcome of a component app-setting update: whether it succeeded, whether no update was
 * needed, and which orchestration response action applies.
 */
namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration;

public class ComponentAppSettingUpdateResult
{
    public bool Success { get; set; }
    public bool UpdateNotRequired { get; set; }
    public OrchestrationResponseAction ResponseAction { get; set; }
    public ComponentAppSettingUpdateResult(bool success, bool updateNotRequired, OrchestrationResponseAction responseAction)
    {
        Success = success;
        UpdateNotRequired = updateNotRequired;
        ResponseAction = responseAction;
    }
}
