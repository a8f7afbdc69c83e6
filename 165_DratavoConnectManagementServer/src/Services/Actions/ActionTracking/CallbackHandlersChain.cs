namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

/// <summary>
/// Delivers one action result to the handler entries in two phases: first-phase handlers in list
/// order, then post handlers in reverse order. Progress lives in fields, so calling
/// NotifySubscribersAsync again resumes where a paused delivery stopped.
/// </summary>
internal class CallbackHandlersChain : IResultsDeliveryContinuation
{
    /* A callback can have the first handlers set (pre-notifications).
     * The first handlers set can be interrupted to be continued later (gaps between notifications).
     * Once the first handlers set is finished (either due to the regular end or due to interruption), the second set begins (post-notifications).
     * The second set cannot be interrupted.
     */

    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    private List<CallbackHandlersCollectionInfo> handlers;     //fake readonly, because can exposed to outer world when interruption takes place
    private ActionResultContext resultContext;  //fake readonly, because can exposed to outer world when interruption takes place
    private IActionResultCallbackInfo callbackInfo;     //fake readonly, because can exposed to outer world when interruption takes place

    private NotificationPhases currentNotificationPhase = NotificationPhases.Notifications;
    /// <summary>
    /// Index of the next entry to run; counts up in the first phase and down in the second.
    /// </summary>
    private int currentHandlersSetIndex;
    /// <summary>
    /// Makes sure the result context is converted to a failure only once, however many first-phase
    /// handlers throw.
    /// </summary>
    private bool handlingFailureHappened;

    private enum NotificationPhases
    {
        Notifications,
        PostNotifications
    }

    public CallbackHandlersChain(List<CallbackHandlersCollectionInfo> handlers, IActionResultCallbackInfo callback, ActionResultContext resultContext)
    {
        this.handlers = handlers;
        this.callbackInfo = callback;
        this.resultContext = resultContext;
    }

    public async Task NotifySubscribersAsync()
    {
        try
        {
            var keepIterating = true;

            while (keepIterating)
            {
                //1st phase
                //PreNotifications - execution in the direct order (as they added to the structure)
                if (currentNotificationPhase == NotificationPhases.Notifications)
                {
                    if (currentHandlersSetIndex >= handlers.Count)      //we reached the bottom of the 1st phase iterations due to the completion of all (first) handlers
                    {
                        // Falls through into the second phase in the same pass. With 3 entries the
                        // index becomes 2, so post handlers run for 2, 1, 0; with no entries it
                        // becomes -1 and nothing runs.
                        currentHandlersSetIndex = handlers.Count - 1;
                        currentNotificationPhase = NotificationPhases.PostNotifications;        //swith on 2nd phase
                    }
                    else
                    {
                        //notify next subscriber
                        var subscriberIndex = currentHandlersSetIndex;
                        // Advanced before the call, so a resumed delivery starts with the next
                        // entry instead of repeating the one that paused.
                        ++currentHandlersSetIndex;

                        var notificationResult = await NotifyNextSubscriberInternalAsync(subscriberIndex);
                        if (notificationResult == CallbackNotificationResult.DelayedContinuation)
                        {
                            keepIterating = false;
                            // Skips the second-phase block; the loop then ends until the chain is
                            // resumed.
                            continue;   //notification process postponed/delayed/interrupted
                        }
                    }
                }

                //2nd phase
                //PostNotifications - execution in the reverse order (from the bottom)
                if (currentNotificationPhase == NotificationPhases.PostNotifications)
                {
                    if (currentHandlersSetIndex < 0)        //no more post-notifiers left processed
                    {
                        keepIterating = false;
                    }
                    else
                    {
                        var postNotificationIndex = currentHandlersSetIndex;
                        --currentHandlersSetIndex;

                        var notificationResult = await PostNotifyNextSubscriberInternalAsync(postNotificationIndex);
                        if (notificationResult == CallbackNotificationResult.DelayedContinuation)
                        {
                            keepIterating = false;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Reached only by exceptions outside the per-handler catches; delivery stops here
            // without rethrowing.
            Log.Error(ex, "Critical failure during callback handling (callback id = {CallbackInfoCallbackId})", callbackInfo.CallbackId);
        }
    }

    private async Task<CallbackNotificationResult> NotifyNextSubscriberInternalAsync(int index)
    {
        var callbackData = handlers[index];

        try
        {
            return await NotifyAsync(callbackData);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to process an action result by the handler (callback id = {CallbackCallbackId}, associated id = {ResultContextAssociatedId})", callbackData.Callback.CallbackId, resultContext?.AssociatedId ?? -1);

            // A throwing handler does not stop the chain; later handlers get the context already
            // converted to failure.
            if (handlingFailureHappened == false)
            {
                handlingFailureHappened = true;
                resultContext.ConvertToFailure(null);
            }
        }

        return CallbackNotificationResult.Continue;
    }

    private async Task<CallbackNotificationResult> PostNotifyNextSubscriberInternalAsync(int index)
    {
        var callbackData = handlers[index];

        try
        {
            return await NotifyAsync(callbackData);
        }
        catch (Exception ex)
        {
            // Post handler failures are only logged and leave the result context as it is.
            Log.Error(ex, "Failed to post-process result by the handler (callback id = {CallbackCallbackId})", callbackData.Callback.CallbackId);
        }

        return CallbackNotificationResult.Continue;
    }

    private async Task<CallbackNotificationResult> NotifyAsync(CallbackHandlersCollectionInfo callbackData)
    {
        if (currentNotificationPhase == NotificationPhases.Notifications)
        {
            var result = CallbackNotificationResult.Continue;

            // The plain handler runs first. Only the interruptible handler's result can pause the
            // chain, and it receives this chain so it can resume it.
            if (callbackData.Handlers.CallbackHandler != null)
            {
                await callbackData.Handlers.CallbackHandler(callbackData.Callback, resultContext);
            }

            if (callbackData.Handlers.InterruptibleCallbackHandler != null)
            {
                result = await callbackData.Handlers.InterruptibleCallbackHandler(callbackData.Callback, resultContext, this);
            }

            return result;
        }

        // The second phase runs post handlers only and never pauses.
        if (callbackData.Handlers.PostCallbackHandler == null)
        {
            return CallbackNotificationResult.Continue;
        }

        await callbackData.Handlers.PostCallbackHandler(callbackData.Callback, resultContext);

        return CallbackNotificationResult.Continue;
    }
}
