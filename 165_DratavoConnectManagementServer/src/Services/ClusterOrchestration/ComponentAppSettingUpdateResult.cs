/*
 * Carries the outcome of applying app setting overrides to a component: whether it succeeded,
 * whether no change was needed, and which response actions follow.
 */
namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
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
}
