/*
 * Holds the handlers for one tracked action result: a required main callback handler and an
 * optional post handler, which stays null when it is left out.
 */
namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;

public class CallbackHandlersCollection
{
    public ActionResultCallbackHandlerDelegate CallbackHandler { get; }
    public ActionResultPostCallbackHandlerDelegate? PostCallbackHandler { get; }

    public CallbackHandlersCollection(ActionResultCallbackHandlerDelegate callbackHandler, ActionResultPostCallbackHandlerDelegate? postCallbackHandler = null)
    {
        CallbackHandler       = callbackHandler;
        PostCallbackHandler = postCallbackHandler;
    }
}
