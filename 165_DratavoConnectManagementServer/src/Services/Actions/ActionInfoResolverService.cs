/*
 * Answers per-action questions through the global action service. Only global actions can be gated
 * by an external integration or carry property reservations; any other action id counts as enabled
 * and has no reservations.
 */
using Dratavo.Connect.ManagementServer.Services.Actions.Global;
using Dratavo.Connect.ManagementServer.Services.GoogleCloud;

namespace Dratavo.Connect.ManagementServer.Services.Actions;
public class ActionInfoResolverService : IActionInfoResolverService
{
    public ActionInfoResolverService(IGlobalActionService globalActionService, IGoogleCloudPubSubService googleCloudPubSubService)
    {
        GlobalActionService = globalActionService;
        GoogleCloudPubSubService = googleCloudPubSubService;
    }
    private IGlobalActionService GlobalActionService { get; }
    private IGoogleCloudPubSubService GoogleCloudPubSubService { get; }
    
    /// <summary>
    /// Returns false if action is dependent on a global feature that is not enabled.
    /// </summary>
    public bool IsExternalIntegrationEnabledForAction(string actionId)
    {
        if (!GlobalActionService.IsGlobalAction(actionId))
        {
            return true; // We want to fire off non global actions as usual
        }

        // Only the Pub/Sub global action depends on an integration switch; every other global
        // action id is treated as enabled.
        return actionId switch
        {
            "Global_SendEventInfoToGoogleCloudPubSub" => GoogleCloudPubSubService.IsEnabled(),
            _ => true
        };
    }
    
    public IList<string>? GetActionPropertyReservations(string actionId)
    {
        if (GlobalActionService.IsGlobalAction(actionId))
        {
            return GlobalActionService.GetActionPropertyReservations(actionId);
        }

        // Non-global actions yield null rather than an empty list, so callers need a null check.
        return default;
    }
}
