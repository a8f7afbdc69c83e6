/*
 * Keeps API device ids keyed by device and protocol instance, with reverse lookup from an API id
 * and merging of two devices' ids; ICacheManagerDevice exposes these same four methods.
 */
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Cache.Orchestration;

namespace Dratavo.Connect.ManagementServer.Cache
{
    public interface IDeviceInternalInfoCache
    {
        Task InitAsync(string dbConnectionString, ICacheSyncScheduler cacheSyncScheduler, ICachesSyncOrchestrator<int> cacheSyncOrchestrator);
        void SetApiDeviceIdForProtocolInstance(int deviceId, int pInstanceId, string apiDeviceId);
        void MergeDevicesInternalIds(int deviceIdKeep, int deviceIdExtra);
        string GetApiDeviceId(int deviceId, int pInstanceId);
        int GetDeviceIdByApiDeviceId(string apiDeviceId);
    }
}
