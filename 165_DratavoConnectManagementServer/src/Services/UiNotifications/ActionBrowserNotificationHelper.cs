/*
 * Decides whether the results of a global action should raise browser notifications for a user. If
 * they should, it subscribes a handler to the action's result callback and stores the descriptor's
 * notification logic, action name and user id in the callback's request context. As each result
 * arrives, the handler reads that stored item and the result's global action response item, looks
 * up the device, and sends either certificate-specific or common notifications.
 * SubscribeForResultsIfRequired has to run before results arrive, because the handler needs the
 * request item it adds.
 */
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Actions.Global;
using Dratavo.Connect.ManagementServer.Services.LogicDistribution;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Serilog;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
namespace Dratavo.Connect.ManagementServer.Services.UiNotifications;

public class ActionBrowserNotificationHelper
{
    public ActionBrowserNotificationHelper(IBrowserNotificationService browserNotificationService, ICacheManagerDevice cacheManagerDevice, IGlobalActionService globalActionService)
    {
        this.browserNotificationService = browserNotificationService;
        this.cacheManagerDevice = cacheManagerDevice;
        this.globalActionService = globalActionService;
    }

    /// <summary>
    /// Subscribes to action results if required by action use cases.
    /// </summary>
    public ActionResultCallback? SubscribeForResultsIfRequired(SubscriptionUseCases subscriptionUseCases, Action action, ActionResultCallback? callback, IEnumerable<int> ids, int? userId)
    {
        // When no handling is needed, the caller's callback is returned untouched, and that
        // callback may be null.
        if (!CheckHandlingRequired(subscriptionUseCases, action, userId, out IGlobalActionDescriptor? actionDescriptor))
        {
            return callback;
        }

        // The returned callback replaces the caller's one. No post-callback handler or
        // fully-processed handler is supplied.
        callback = ActionResultCallback.Subscribe(callback, ids, ActionResultCallbackHandlerAsync, postCallbackHandler: default(ActionResultPostCallbackHandlerDelegate), fullyProcessedHandler: default(System.Action));

        // The handler receives only the callback info and the result context, so everything it
        // needs later is carried in this request item.
        callback.RequestContext.Add(new ActionNotificationsRequestBagItem(actionDescriptor.NotificationLogicId, actionDescriptor.Name, userId));

        return callback;
    }

    /// <summary>
    /// Handles action result callbacks by processing global action results and triggering notifications.
    /// </summary>
    private async Task ActionResultCallbackHandlerAsync(IActionResultCallbackInfo callback, ActionResultContext resultContext)
    {
        // The method contains no await, so all of its work finishes before the returned task does.
        TryProcessGlobalActionCallbackResults(callback, resultContext);
    }

    private void TryProcessGlobalActionCallbackResults(IActionResultCallbackInfo callback, ActionResultContext resultContext)
    {
        TryTriggerGlobalActionUiNotifications(callback, resultContext);
    }

    /// <summary>
    /// Returns true only when the action is global, a user id is given, the use case is not
    /// Unknown, a descriptor is found, and that descriptor's configured use cases include this one.
    /// actionDescriptor stays set whenever a descriptor is found, even if a later check returns
    /// false.
    /// </summary>
    private bool CheckHandlingRequired(SubscriptionUseCases subscriptionUseCases, Action action, int? userId, out IGlobalActionDescriptor? actionDescriptor)
    {
        bool unknown = false;
        // A null action or id falls back to "?" for the descriptor lookup and for logging.
        string actionName = action?.Id ?? "?";
        string actionText = actionName;

        actionDescriptor = null;

        if (!globalActionService.IsGlobalAction(action))
        {
            return false;
        }

        if (userId == null)
        {
            return false;
        }

        // Unknown means the caller did not specify a use case. It is logged as an error instead of
        // being silently ignored.
        if (subscriptionUseCases == SubscriptionUseCases.Unknown)
        {
            Log.Error("Subscription use cases is not specified");
            return false;
        }

        if (globalActionService.TryGetDescriptorByActionId(actionName, out actionDescriptor))
        {
            GlobalActionNotificationLogic notificationLogicId = actionDescriptor.NotificationLogicId;

            actionText = actionDescriptor.Name;
        }
        else
        {
            unknown = true;
        }

        if (unknown)
        {
            Log.Error("Action {actionName} is unknown", actionText);
            return false;
        }

        if (actionDescriptor.UseCasesToTriggerNotifications == null)
        {
            Log.Error("Subscription use cases are not configured for Action {actionName} ", actionText);
            return false;
        }

        // A use case that is configured elsewhere but absent here returns false without logging.
        // This is an ordinary "not needed" case.
        if (!actionDescriptor.UseCasesToTriggerNotifications.Contains(subscriptionUseCases))
        {
            return false;
        }

        return true;
    }

    private void TryTriggerGlobalActionUiNotifications(IActionResultCallbackInfo callback, ActionResultContext resultContext)
    {
        try
        {
            // If either bag item is missing, the result is not one this helper subscribed to or
            // carries no global action response, and the method returns silently.
            if (!callback.RequestContext.TryGet<ActionNotificationsRequestBagItem>(out ActionNotificationsRequestBagItem? requestBag))
            {
                return;
            }

            if (!resultContext.Results.TryGet<GlobalActionResponseBagItem>(out GlobalActionResponseBagItem? responseBag))
            {
                return;
            }

            IDevice? device = cacheManagerDevice.GetDeviceById(resultContext.AssociatedId);

            // The path is chosen by the notification logic captured at subscription time, not by
            // the current result.
            if (requestBag.notificationLogicId == GlobalActionNotificationLogic.CertificateRelated)
            {
                SendCertificateRelatedNotifications(device, requestBag, responseBag, callback, resultContext);
            }
            else
            {
                SendCommonLogicNotifications(device, requestBag, responseBag, callback, resultContext);
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged with the device id and not rethrown, so a notification failure
            // does not propagate out of the result callback.
            Log.Error(ex, "Failed to trigger UI notifications for device id: {deviceId}", resultContext.AssociatedId);
        }
    }

    private void SendCommonLogicNotifications(IDevice device, ActionNotificationsRequestBagItem requestBag, GlobalActionResponseBagItem responseBag, IActionResultCallbackInfo callback, ActionResultContext resultContext)
    {
        // Sends a single notification that carries the result's success flag and description
        // together with the response's error code and group name.
        browserNotificationService.SendGlobalActionResultNotification(resultContext.Success, resultContext.Description, device.Id, device.Name, requestBag.ActionName, requestBag.UserId, responseBag.ErrorCode, responseBag.GroupName);
    }

    private void SendCertificateRelatedNotifications(IDevice device, ActionNotificationsRequestBagItem requestBag, GlobalActionResponseBagItem responseBag, IActionResultCallbackInfo callback, ActionResultContext resultContext)
    {
        // for certificate related flows we can receive two nodes one for certificate device flow and one for device flow.
        // In that case we need to choose the certificate device node if present then use that for the notifications.
        if (!resultContext.Results.TryGet<DeviceCertificateResultItem>(out var certificateContext))
        {
            // Makes the certificate result explicitly null when it is absent, so the step check
            // below falls through to the update notification.
            certificateContext = null;
        }

        if (device == null)
        {
            // shouldn't happen but safety net.
            return;
        }

        // A failed certificate flow sends the same generic result notification that the common
        // path sends, including the error code and group name.
        if (!resultContext.Success)
        {
            browserNotificationService.SendGlobalActionResultNotification(resultContext.Success, resultContext.Description, device.Id, device.Name, requestBag.ActionName, requestBag.UserId, responseBag.ErrorCode, responseBag.GroupName);
            return;
        }

        // The Generation step gets the "generated" notification; any other step, or a result
        // without a certificate node, gets the update notification.
        if (certificateContext?.Step == CertificateProcessingStep.Generation)
        {
            browserNotificationService.SendDeviceCertsUpdateGeneratedNotification(device.Id, device.Name, requestBag.UserId);
        }
        else
        {
            browserNotificationService.SendDeviceCertsUpdateNotification(device.Id, device.Name, requestBag.UserId);
        }
    }

    private IBrowserNotificationService browserNotificationService;

    private ICacheManagerDevice cacheManagerDevice;

    private IGlobalActionService globalActionService;

    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
}

/// <summary>
/// Carries the subscription-time data between SubscribeForResultsIfRequired and the result handler.
/// The property notificationLogicId is lowercase, and the handler reads it under that exact name.
/// </summary>
public record ActionNotificationsRequestBagItem(GlobalActionNotificationLogic notificationLogicId, string ActionName, int? UserId) : IActionContextBagItem;
