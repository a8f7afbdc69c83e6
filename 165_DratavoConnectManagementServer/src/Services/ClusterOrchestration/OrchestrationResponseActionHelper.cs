/*
 * Extension that reports a reboot as required exactly when the response action flags include
 * ReloadComponent.
 */
namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
    public static class OrchestrationResponseActionHelper
    {
        public static bool IsRebootRequired(this OrchestrationResponseAction actionsSet)
        {
            return actionsSet.HasFlag(OrchestrationResponseAction.ReloadComponent);
        }
    }
}
