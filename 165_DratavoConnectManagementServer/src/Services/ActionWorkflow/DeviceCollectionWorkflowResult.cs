/*
 * Folds per-device action counts into two figures: the largest total seen on any device and the
 * smallest successful count. Entries with a total below 1 are ignored.
 */
using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public readonly record struct DeviceCollectionWorkflowResult(int MaxTotalPerDevice, int MinSuccessfulPerDevice)
{
    public static DeviceCollectionWorkflowResult Aggregate(IReadOnlyList<DeviceCollectionWorkflowResult> list)
    {
        DeviceCollectionWorkflowResult result = new(0, 0);

        foreach (var uaw in list)
        {
            result = result.Add(uaw.MaxTotalPerDevice, uaw.MinSuccessfulPerDevice);
        }

        return result;
    }

    internal static DeviceCollectionWorkflowResult Aggregate(IReadOnlyList<DeviceWorkflowResult> list)
    {
        DeviceCollectionWorkflowResult result = new(0, 0);

        foreach (var uaw in list)
        {
            result = result.Add(uaw);
        }

        return result;
    }

    internal DeviceCollectionWorkflowResult Add(DeviceWorkflowResult deviceWorkflowResult) => Add(deviceWorkflowResult.Total, deviceWorkflowResult.Successful);

    /// <summary>
    /// Result for device execution aggregation.
    /// </summary>
    /// <param name="nextTotal">Count of all the actions initiated on device (success + failed + intermediately failed).</param>
    /// <param name="nextSuccessful">Count of all successful actions on device.</param>
    private DeviceCollectionWorkflowResult Add(int nextTotal, int nextSuccessful)
    {
        // A device with no actions would otherwise drag the minimum successful count to zero.
        if (nextTotal < 1)
        {
            return this;
        }

        // MaxTotalPerDevice is 0 only before any counted entry, so the first one seeds the
        // minimum. Example: (3,3), (0,0), (5,2) gives (3,3), then skips, then (5,2).
        return new DeviceCollectionWorkflowResult(
            nextTotal > MaxTotalPerDevice ? nextTotal : MaxTotalPerDevice,
            nextSuccessful < MinSuccessfulPerDevice || MaxTotalPerDevice == 0 ? nextSuccessful : MinSuccessfulPerDevice
            );
    }
}
