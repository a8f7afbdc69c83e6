/*
 * Pairs a tracked callback's info with its handler collection in a single value-type record whose
 * two members can be reassigned.
 */
namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;

public record struct CallbackHandlersCollectionInfo(
    IActionResultCallbackInfo Callback,
    CallbackHandlersCollection Handlers)
{
    public IActionResultCallbackInfo Callback { get; set; } = Callback;

    public CallbackHandlersCollection Handlers { get; set; } = Handlers;
}
