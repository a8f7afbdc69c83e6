/*
 * Disposable tracker with a Run method. It links request ids to a result callback and delivers a
 * result either by related request id or straight to a callback. It also hands out device id
 * trackers built over one or more id packs.
 */
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public interface IActionResultTracker : IDisposable
{
    void Run();

    Task TryDeliverActionResultAsync(uint relatedRequestId, ActionResultContext resultContext);
    Task TryDeliverActionResultAsync(ActionResultCallback actionResultCallback, ActionResultContext resultContext);
    void LinkRequestIdsToResultCallback(ActionResultCallback resultHandler, IEnumerable<uint> requestIds);
    IDeviceIdTracker GetTracker(params IEnumerable<int>[] deviceIdsPacks);
}
