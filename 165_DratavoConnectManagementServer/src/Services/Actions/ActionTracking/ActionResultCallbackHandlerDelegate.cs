/*
 * Delegate shapes for delivering an action result to a callback. The plain and post handlers take
 * the callback info and result context. The interruptible handler also receives a delivery
 * continuation and returns Continue or DelayedContinuation, where Continue is the zero value.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.Services.LogicDistribution;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public delegate Task ActionResultCallbackHandlerDelegate(
    IActionResultCallbackInfo callback, ActionResultContext resultContext);


public enum CallbackNotificationResult
{
    Continue,
    DelayedContinuation
}

public delegate Task<CallbackNotificationResult> ActionResultInterruptibleCallbackHandlerDelegate(
    IActionResultCallbackInfo callback, ActionResultContext resultContext,
    IResultsDeliveryContinuation continuation);

public delegate Task ActionResultPostCallbackHandlerDelegate(
    IActionResultCallbackInfo callback, ActionResultContext resultContext);
