/*
 * Tracks which device ids are still waiting to be processed. Ids passed to the constructor start
 * as pending. MarkAsProcessed moves ids into the processed set, and ForgetAsProcessed removes ids
 * from the pending set without recording them. NotProcessedIds returns the live pending set rather
 * than a copy, so callers see later changes and can alter the set themselves.
 */
namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;

public class DeviceIdTracker : IDeviceIdTracker
{
    private HashSet<int> associatedDeviceIds = [];

    public HashSet<int> MarkedAsProcessedIds { get; } = [];

    public HashSet<int> NotProcessedIds => associatedDeviceIds;

    public DeviceIdTracker()
    {
    }

    /// <param name="deviceIdsPacks">
    ///     The argument is an array of collections. (e.g. new [] {1, 2, 3 }, new List of {4, 5, 6 }, new HashSet of {7,
    ///     8, 9}).
    /// </param>
    public DeviceIdTracker(params IEnumerable<int>?[] deviceIdsPacks)
    {
        // Null packs are skipped, and duplicates across packs collapse: {1,2} and {2,3} give a
        // pending set of {1,2,3}.
        foreach (var deviceIds in deviceIdsPacks)
        {
            if (deviceIds is null)
            {
                continue;
            }

            foreach (var deviceId in deviceIds)
            {
                associatedDeviceIds.Add(deviceId);
            }
        }
    }

    /// <summary>
    /// Clears only the pending set; MarkedAsProcessedIds keeps its contents.
    /// </summary>
    public void ForgetAsProcessedAll()
    {
        associatedDeviceIds.Clear();
    }

    public void ForgetAsProcessed(int? deviceId)
    {
        if (deviceId is null)
        {
            return;
        }

        associatedDeviceIds.Remove(deviceId.Value);
    }

    public void ForgetAsProcessed(int deviceId)
    {
        associatedDeviceIds.Remove(deviceId);
    }

    public void ForgetAsProcessed(IEnumerable<int>? deviceIds)
    {
        if (deviceIds is null)
        {
            return;
        }

        // Ids that are not pending are ignored.
        associatedDeviceIds.ExceptWith(deviceIds);
    }

    /// <summary>
    /// An id that was never pending is still added to the processed set; removing it from the
    /// pending set then does nothing.
    /// </summary>
    public void MarkAsProcessed(int? deviceId)
    {
        if (deviceId is null)
        {
            return;
        }

        MarkedAsProcessedIds.Add(deviceId.Value);
        associatedDeviceIds.Remove(deviceId.Value);
    }

    public void MarkAsProcessed(int deviceId)
    {
        MarkedAsProcessedIds.Add(deviceId);
        associatedDeviceIds.Remove(deviceId);
    }

    public void MarkAsProcessed(IEnumerable<int>? deviceIds)
    {
        if (deviceIds is null)
        {
            return;
        }

        foreach (var deviceId in deviceIds)
        {
            MarkedAsProcessedIds.Add(deviceId);
            associatedDeviceIds.Remove(deviceId);
        }
    }
}
