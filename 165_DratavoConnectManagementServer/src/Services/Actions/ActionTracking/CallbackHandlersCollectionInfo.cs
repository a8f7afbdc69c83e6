/*
 * Pairs a subscriber's callback info with its handlers, one entry per subscriber in the chain.
 */
namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public record struct CallbackHandlersCollectionInfo(IActionResultCallbackInfo Callback, CallbackHandlersCollection Handlers);
