using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking
{
    /// <summary>
    /// Delivery handler, followed by the post handler with the same arguments.
    /// </summary>
    public delegate Task ActionResultCallbackHandlerDelegate(IActionResultCallbackInfo callback, ActionResultContext resultContext);

    public delegate Task ActionResultPostCallbackHandlerDelegate(IActionResultCallbackInfo callback, ActionResultContext resultContext);

    /// <summary>
    /// Information that was added to action scheduler request(s) by requester so processing part can know where from the request(s) came to
    /// </summary>
    public interface IActionResultCallbackInfo
    {
        /// <summary>
        /// Id that ties result deliveries back to this requester.
        /// </summary>
        uint CallbackId { get; }

        // just to help debugging
        string ToString();
    }
}
