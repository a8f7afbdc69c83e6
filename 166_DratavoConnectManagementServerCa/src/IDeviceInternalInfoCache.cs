namespace Dratavo.Connect.ManagementServer.Cache;

using Orchestration;

/// <summary>
/// Tracks the 'official' ID that the Device has in the device's system as
/// devices may have more than one ID
/// </summary>
public interface IDeviceInternalInfoCache : IOrchestratorDrivenCachesManager<int>
{
   /// <summary>
   /// Tries to get the Api Device Id.
   /// </summary>
   /// <param name="deviceId">The device identifier.</param>
   /// <param name="pInstanceId">The protocol instance identifier.</param>
   /// <returns>The ApiDeviceId or null if no internalId is found.</returns>
   string GetApiDeviceId(int deviceId, int pInstanceId);

   /// <summary>
   /// Returns -1 for a blank or unknown api id.
   /// </summary>
   int GetDeviceIdByApiDeviceId(string apiDeviceId);

   /// <summary>
   /// Invalid ids or a blank api id are logged and ignored.
   /// </summary>
   void SetApiDeviceIdForProtocolInstance(int deviceId, int pInstanceId, string apiDeviceId);

   /// <summary>
   /// deviceIdKeep receives all of deviceIdExtra's ids, and deviceIdExtra is removed.
   /// </summary>
   void MergeDevicesInternalIds(int deviceIdKeep, int deviceIdExtra);

   Task InitAsync(
      string dbConnectionString,
      ICacheSyncScheduler cacheSyncScheduler,
      ICachesSyncOrchestrator<int> cacheSyncOrchestrator);
}
