/*
 * Holds one subscriber's handlers. CallbackHandlersChain skips any that are null and runs the post
 * handlers in reverse order.
 */
namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public record CallbackHandlersCollection(ActionResultCallbackHandlerDelegate CallbackHandler, ActionResultInterruptibleCallbackHandlerDelegate InterruptibleCallbackHandler, ActionResultPostCallbackHandlerDelegate PostCallbackHandler);
