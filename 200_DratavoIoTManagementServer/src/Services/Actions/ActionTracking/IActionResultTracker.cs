using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking
{
    /// <summary>
    /// Tracks subscribed callbacks and checks that they should be disposed either by action receipts or by expiration
    /// </summary>
    public interface IActionResultTracker : IDisposable
    {
        /// <summary>
        /// Starts tracking, including expiry checks.
        /// </summary>
        void Run();

        /// <summary>
        /// Routes a result by request id; does nothing if no callback is linked.
        /// </summary>
        Task TryDeliverActionResultAsync(uint relatedRequestId, ActionResultContext resultContext);
        Task TryDeliverActionResultAsync(ActionResultCallback actionResultCallback, ActionResultContext resultContext);

        /// <summary>
        /// Must be called before results for these ids arrive, or they find no callback.
        /// </summary>
        void LinkRequestIdsToResultCallback(ActionResultCallback resultHandler, IEnumerable<uint> requestIds);

        /// <summary>
        /// Combines several id packs into one tracker.
        /// </summary>
        IDeviceIdTracker GetTracker(params IEnumerable<int>[] deviceIdsPacks);
    }
}
