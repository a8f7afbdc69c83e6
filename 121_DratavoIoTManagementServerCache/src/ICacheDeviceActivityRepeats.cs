/*
 * Contract for tracking repeated device activity: configuring queue size per device and repeat
 * limit, seeding device IDs, feeding activity items, counting repeats and removing devices.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Cache
{
    public interface ICacheDeviceActivityRepeats
    {
        void Configure(int maxQueueSizePerDevice, int maxRepeats);
        void Initialize(IEnumerable<int> deviceIds);
        int Count(int deviceId, DeviceActivityCacheItem item);
        List<int> OnDeviceActivity(IEnumerable<int> deviceIds, DeviceActivityCacheItem item);
        void DeleteDevices(int[] deviceIds);
        uint GetChainId();
    }
}
