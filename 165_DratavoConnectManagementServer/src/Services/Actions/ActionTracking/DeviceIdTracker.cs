/*
 * Tracks which device ids still await processing. The constructor merges id packs into a pending
 * set. MarkAsProcessed moves ids from pending into MarkedAsProcessedIds, while ForgetAsProcessed
 * drops ids from pending without recording them. For example, packs {1,2} and {2,3} give pending
 * {1,2,3}; marking 2 then leaves pending {1,3} and marked {2}.
 */
namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

using System.Collections.Generic;

public class DeviceIdTracker : IDeviceIdTracker
{
    /// <summary>
    /// Exposes the live pending set, so callers that change it change the tracker.
    /// </summary>
    public HashSet<int> NotProcessedIds => associatedDeviceIds;
    private HashSet<int> associatedDeviceIds = [];

    public HashSet<int> MarkedAsProcessedIds { get; } = [];

    public DeviceIdTracker()
    {

    }

    public DeviceIdTracker(params IEnumerable<int>[] deviceIdsPacks)
    {
        foreach (var deviceIdsPack in deviceIdsPacks)
        {
            // Null packs are skipped, and duplicates across packs collapse into one entry in the
            // set.
            if (deviceIdsPack == null)
            {
                continue;
            }

            foreach (var associatedDeviceId in deviceIdsPack)
            {
                associatedDeviceIds.Add(associatedDeviceId);
            }
        }
    }

    /// <summary>
    /// Clears only the pending set; ids already marked stay in MarkedAsProcessedIds.
    /// </summary>
    public void ForgetAsProcessedAll()
    {
        associatedDeviceIds.Clear();
    }

    public void ForgetAsProcessed(int? deviceId)
    {
        if (deviceId.HasValue == false)
        {
            return;
        }

        associatedDeviceIds.Remove(deviceId.Value);
    }

    public void ForgetAsProcessed(int deviceId)
    {
        associatedDeviceIds.Remove(deviceId);
    }

    public void ForgetAsProcessed(IEnumerable<int> deviceIds)
    {
        if (deviceIds == null)
        {
            return;
        }

        associatedDeviceIds.ExceptWith(deviceIds);
    }

    public void MarkAsProcessed(int? deviceId)
    {
        if (deviceId.HasValue == false)
        {
            return;
        }

        // A null id is ignored, and an id is recorded as marked even if it was never pending.
        MarkedAsProcessedIds.Add(deviceId.Value);
        associatedDeviceIds.Remove(deviceId.Value);
    }

    public void MarkAsProcessed(int deviceId)
    {
        MarkedAsProcessedIds.Add(deviceId);
        associatedDeviceIds.Remove(deviceId);
    }

    public void MarkAsProcessed(IEnumerable<int> deviceIds)
    {
        if (deviceIds == null)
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
