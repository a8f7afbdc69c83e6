/*
 * Identifies a result callback by a uint id together with its request context.
 */
namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public interface IActionResultCallbackInfo
{
    uint CallbackId { get; }
    ActionContextBag RequestContext { get; }
    string ToString();
}
