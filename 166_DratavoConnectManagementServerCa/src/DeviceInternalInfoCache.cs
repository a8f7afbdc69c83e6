/*
 * Keeps an in-memory two-way map between device ids and their per-protocol-instance ApiDeviceIds,
 * loaded from the DeviceToApiDeviceIds table by InitAsync. Setters and merges take the write lock,
 * update data and reverse together, and record each changed (device, protocol instance) pair in
 * one of three dirty sets: new, modified or deleted. SyncBackBufferAsync, called through the
 * orchestrator base class, flushes those sets in the order Deleted, New, Modified. Each batch
 * callback re-reads the current values under the read lock, then writes them by DELETE,
 * SqlBulkCopy or a table-valued UPDATE. InitAsync must run before any sync, because it sets the
 * connection string, the scheduler and the empty DataTable that the batch writers fill.
 */
namespace Dratavo.Connect.ManagementServer.Cache;

using Common;
using Common.Extensions;
using Common.Logging;
using Common.ResourceManagement;
using Microsoft.Data.SqlClient;
using Orchestration;
using System.Data;
using System.Reflection;
using System.Text;
using Telemetry;
using Dratavo.Connect.Telemetry;

/// <summary>
/// Implements thread-safe access and modification of the DB table DeviceToApiDeviceIds
/// Devices have a unique device id and can have multiple Api Device Id, one per Protocol Instance Id,
/// PIs usually represent a Protocol+API Source combination
/// In memory tables are pre-loaded from DB during Init
/// Modifications to the in-Memory tables are tracked for later update of DB
/// </summary>
public partial class DeviceInternalInfoCache : OrchestratorDrivenCachesManager<int>,
   IDeviceInternalInfoCache
{
   private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
   /// <summary>
   /// Set by InitAsync and used by each batch writer to open its own connection.
   /// </summary>
   private string dbConnectionString;

   //maps deviceId --> (protocolInstanceId --> internalId)
   private Dictionary<int, Dictionary<int, string>> data
      = new Dictionary<int, Dictionary<int, string>>();

   //maps internalId --> deviceid
   private Dictionary<string, int> reverse = new Dictionary<string, int>();
   /// <summary>
   /// Guards data and reverse. Dirty pairs are recorded while the write lock is held, but the batch
   /// writers only take the read lock while they copy values out.
   /// </summary>
   private ReaderWriterLockSlim locker = new ReaderWriterLockSlim();

   //Keeps track of added and deleted records that need to be written to DB
   private DoubleBufferedCacheHash<DeviceIdProtocolInstanceIdPair> DirtyDevicesInternalModified;
   private DoubleBufferedCacheHash<DeviceIdProtocolInstanceIdPair> DirtyDevicesInternalNew;
   private DoubleBufferedCacheHash<DeviceIdProtocolInstanceIdPair> DirtyDevicesInternalDeleted;

   private ICacheSyncScheduler cacheSyncScheduler;
   /// <summary>
   /// Empty table with the column layout of DeviceToApiDeviceIds, shared by the New and Modified
   /// writers, which clear and refill it per batch. Columns are set by position; the New writer
   /// leaves column 0 unset.
   /// </summary>
   private DataTable dataTableBulkOperations;

   public DeviceInternalInfoCache(ITelemetryService telemetryService, IResourceTracker resourceTracker)
   {
      DirtyDevicesInternalNew = new("DirtyDevicesInternalNew", telemetryService, resourceTracker, 1000);
      DirtyDevicesInternalModified = new("DirtyDevicesInternalModified", telemetryService, resourceTracker, 1000);
      DirtyDevicesInternalDeleted = new("DirtyDevicesInternalDeleted", telemetryService, resourceTracker, 1000);

      // Hands the three dirty sets to the base class as the caches it manages.
      Caches = [DirtyDevicesInternalNew, DirtyDevicesInternalModified, DirtyDevicesInternalDeleted];
   }

   protected override IEnumerable<IOrchestratorDrivenCache> Caches { get; }
   protected override string Name => nameof(DeviceInternalInfoCache);

   public async Task InitAsync(
      string dbConnectionString,
      ICacheSyncScheduler cacheSyncScheduler,
      ICachesSyncOrchestrator<int> cacheSyncOrchestrator)
   {
      this.dbConnectionString = dbConnectionString;
      this.cacheSyncScheduler = cacheSyncScheduler;
      RegisterCachesSyncOrchestrator(cacheSyncOrchestrator);

      // TOP 0 returns no rows, only the schema, so the table gets the database columns in table
      // order.
      dataTableBulkOperations = await SQLHelper.ExecQueryDataTableAsync(
         dbConnectionString,
         "SELECT TOP 0 * FROM [DeviceToApiDeviceIds]");

      using (SqlConnection sqlConn = new(dbConnectionString))
      {
         await sqlConn.OpenAsync();
         SqlDataReader reader = await new SqlCommand(
            "SELECT [DeviceId], [ProtocolInstanceId], [ApiDeviceId] FROM [DeviceToApiDeviceIds]",
            sqlConn).ExecuteReaderAsync();

         while (await reader.ReadAsync())
         {
            int devId = reader.GetInt32(0);
            Dictionary<int, string> pd = data.GetOrAdd(devId, _ => new Dictionary<int, string>());

            int protInstanceId = reader.GetInt32(1);
            string internalId = reader.GetString(2);
            // TryAdd keeps the first row if a (device, protocol instance) pair repeats, and the
            // reverse TryAdd likewise keeps the first device seen for an ApiDeviceId.
            pd.TryAdd(protInstanceId, internalId);

            reverse.TryAdd(internalId, devId);
         }

         await reader.CloseAsync();
      }
   }

   public void SetApiDeviceIdForProtocolInstance(int deviceId, int pInstanceId, string apiDeviceId)
   {
      // Ids must be positive and the ApiDeviceId non-blank; otherwise the call is logged and
      // ignored, and nothing is tracked.
      if (deviceId <= 0 || pInstanceId <= 0 || string.IsNullOrWhiteSpace(apiDeviceId))
      {
         Log.Error($"Trying to save invalid ApiDeviceId mapping. DeviceId: {deviceId}, Protocol Instance Id: {pInstanceId}, Api Device Id {apiDeviceId}");
         return;
      }
      locker.EnterWriteLock();
      try
      {
         // take care of Protocol Instance Ids
         if (data.TryGetValue(deviceId, out Dictionary<int, string> targetMapForDevice))
         {
            // The upsert decides whether the pair counts as New, Modified or unchanged.
            UpsertIntoDeviceApiMapTrackChanges(targetMapForDevice, deviceId, pInstanceId, apiDeviceId);
         }
         else //device doesn't have any ApiDeviceId maps yet
         {
            // First mapping for this device, so the pair is always New.
            data[deviceId] = new Dictionary<int, string> { [pInstanceId] = apiDeviceId };
            DirtyDevicesInternalNew.AddItem(new(deviceId, pInstanceId));
         }

         // Runs even when the forward value was unchanged; reverse is never tracked for the DB,
         // since only data rows are persisted.
         reverse[apiDeviceId] = deviceId;
         Log.Debug($"setting info (deviceId {deviceId}, protocolInstanceID {pInstanceId} to apiDeviceId {apiDeviceId})");
      }
      finally
      {
         locker.ExitWriteLock();
      }
   }

   /// <summary>
   /// Moves every mapping of deviceIdExtra onto deviceIdKeep, and extra values win on conflicts.
   /// Example: keep 5 has {1:"a"} and extra 9 has {1:"b", 2:"c"}. Then 5 becomes {1:"b", 2:"c"},
   /// (5,1) is tracked as Modified and (5,2) as New, "b" and "c" map back to 5, and (9,0) is
   /// tracked as Deleted.
   /// </summary>
   public void MergeDevicesInternalIds(int deviceIdKeep, int deviceIdExtra)
   {
      locker.EnterWriteLock();
      try
      {
         // An unknown extra device makes the merge a no-op, whatever the state of the kept device.
         if (!data.TryGetValue(deviceIdExtra, out Dictionary<int, string> tobeMergedMapOfDevice))
         {
            return;
         }

         if (tobeMergedMapOfDevice.Count == 0) //empty record, but still a row in table, kill it
         {
            data.Remove(deviceIdExtra);
            reverse.RemoveWhere(kvp => kvp.Value == deviceIdExtra);
            DirtyDevicesInternalDeleted.AddItem(new DeviceIdProtocolInstanceIdPair(deviceIdExtra));
            return;
         }

         // The kept device gets an empty map if it had no mappings yet.
         Dictionary<int, string> targetMapForDevice = data.GetOrAdd(deviceIdKeep, _ => new());

         //copy each Protocol Instance Entry to targetMapOfDevice and add to extra changes it if already exists there
         //but it's different
         //copy r to reverse as well
         foreach ((int pInstanceId, string apiDeviceId) in tobeMergedMapOfDevice)
         {
            UpsertIntoDeviceApiMapTrackChanges(targetMapForDevice, deviceIdKeep, pInstanceId, apiDeviceId);
            reverse[apiDeviceId] = deviceIdKeep;
         }

         //finally remove the extra from the cache and reverse cache
         data.Remove(deviceIdExtra);
         // The loop already re-pointed the extra's own ids, so this only drops reverse entries
         // that still name the extra device.
         reverse.RemoveWhere(kvp => kvp.Value == deviceIdExtra);

         // A deletion record carries only the device id; the sync deletes all rows of that device.
         DirtyDevicesInternalDeleted.AddItem(new DeviceIdProtocolInstanceIdPair(deviceIdExtra));
         Log.Debug($"merged {deviceIdExtra} into {deviceIdKeep}");
      }
      finally
      {
         locker.ExitWriteLock();
      }
   }

   /// <summary>
   /// Records the pair as New if absent or Modified if its value differs, then stores the value; an
   /// equal value returns before any tracking. A pair set and then changed before a sync sits in
   /// both New and Modified; New is flushed first, so the insert and then the update both write the
   /// latest value.
   /// </summary>
   private void UpsertIntoDeviceApiMapTrackChanges(
      Dictionary<int, string> targetMapForDevice,
      int deviceId,
      int protocolInstanceId,
      string apiDeviceId)
   {
      if (!targetMapForDevice.TryGetValue(protocolInstanceId, out string existing))
      {
         DirtyDevicesInternalNew.AddItem(new DeviceIdProtocolInstanceIdPair(deviceId, protocolInstanceId));
      }
      else if (existing != apiDeviceId)
      {
         DirtyDevicesInternalModified.AddItem(new DeviceIdProtocolInstanceIdPair(deviceId, protocolInstanceId));
      }
      else //it exists and it's already the correct value, no change required
      {
         return;
      }

      targetMapForDevice[protocolInstanceId] = apiDeviceId;
   }

   /// <summary>
   /// Returns null for non-positive ids, an unknown device or an unknown protocol instance.
   /// </summary>
   public string GetApiDeviceId(int deviceId, int pInstanceId)
   {
      if (deviceId <= 0 || pInstanceId <= 0)
      {
         Log.Error($"Trying to get invalid ApiDeviceId mapping. DeviceId: {deviceId}, Protocol Instance Id: {pInstanceId}");
         return null;
      }

      locker.EnterReadLock();
      try
      {
         if (!data.TryGetValue(deviceId, out var protInstMap))
         {
            return null;
         }
         else
         {
            return protInstMap.GetValueOrDefault(pInstanceId);
         }
      }
      finally
      {
         locker.ExitReadLock();
      }
   }
   /// <summary>
   /// Returns -1 for a blank ApiDeviceId or one that has no mapping.
   /// </summary>
   public int GetDeviceIdByApiDeviceId(string apiDeviceId)
   {
      if (string.IsNullOrWhiteSpace(apiDeviceId))
      {
         Log.Error($"Trying to get invalid ApiDeviceId mapping. Api Device Id {apiDeviceId}");
         return -1;
      }
      locker.EnterReadLock();
      try
      {
         int deviceId = reverse.GetValueOrDefault(apiDeviceId, -1);
         Log.Debug($"looking up Api Device Id {apiDeviceId} is deviceId {deviceId}");
         return deviceId;
      }
      finally
      {
         locker.ExitReadLock();
      }
   }

   /// <summary>
   /// Dumps both maps under the read lock, giving an empty string when both are empty, or else
   /// Name, one line per forward pair, then the reverse entries.
   /// </summary>
   public override string ToString()
   {
      locker.EnterReadLock();
      try
      {
         if (data.Count == 0 && reverse.Count == 0)
         {
            return string.Empty;
         }

         StringBuilder sb = new StringBuilder();
         sb.AppendLine(Name);
         foreach (var devMap in data)
         {
            foreach (var pIdInternalIdMap in devMap.Value)
            {
               sb.AppendLine($"DeviceId: {devMap.Key} - ProtocolInstanceId: {pIdInternalIdMap.Key} - ApiDeviceId: {pIdInternalIdMap.Value}");
            }
         }

         sb.AppendLine("reverse:");
         foreach (var r in reverse)
         {
            sb.AppendLine($"apiDeviceId: {r.Key}   deviceId: {r.Value}");
         }

         return sb.ToString();
      }
      finally
      {
         locker.ExitReadLock();
      }
   }

   protected override async Task SyncBackBufferAsync(ICachesSyncResults<int> syncResults)
   {
      // Counts how many flushes finished, so the error log shows whether Deleted (0), New (1) or
      // Modified (2) failed.
      int index = 0;
      try
      {
         // Deleted is flushed before New, so a device merged away and then given a new mapping
         // keeps that mapping: its old rows go first and the new row is inserted after.
         await DirtyDevicesInternalDeleted.FlushBackBufferAsync(
            null,
            SyncUpToDbDeletedBatchAsync,
            cacheSyncScheduler);

         index++;

         await DirtyDevicesInternalNew.FlushBackBufferAsync(
            null,
            SyncUpToDbNewBatchAsync,
            cacheSyncScheduler);

         index++;

         // Only the Modified flush reports back: the flushed device ids are merged, once each,
         // into the ModifiedDevices result set.
         HashSet<int> modifiedDevices = syncResults.GetResultHashSet(CacheContentTagId.ModifiedDevices);

         await DirtyDevicesInternalModified.FlushBackBufferAsync(
            flushed => modifiedDevices.UnionWith(
               flushed.Select(x => x.DeviceId).Distinct()),
            SyncUpToDbModifiedBatchAsync,
            cacheSyncScheduler);
      }
      catch (Exception e)
      {
         Log.Error($"Failed to sync buffer index = {index}", e);
         // Rethrown after logging, so the caller sees the failure of the stage named by index.
         throw;
      }
   }

   /// <summary>
   /// Reads data under the read lock of locker.
   /// </summary>
   private async Task SyncUpToDbNewBatchAsync(IEnumerable<DeviceIdProtocolInstanceIdPair> myDirtyDeviceIds)
   {
      // Cleared before the lock is taken, because the shared table still holds the previous
      // batch's rows.
      dataTableBulkOperations.Clear();
      locker.EnterReadLock();
      try
      {
      foreach ((int deviceId, int protocolInstanceId) in myDirtyDeviceIds)
      {
         if (!data.TryGetValue(deviceId, out Dictionary<int, string> devicesPiMap)
            || !devicesPiMap.TryGetValue(protocolInstanceId, out string val)
            || string.IsNullOrEmpty(val))
         {
            // A pair whose mapping is gone or empty is skipped, for example when a merge removed
            // the device after the pair was recorded.
            Log.Error($"No iternal data found for deviceId {deviceId}. DB Sync not possible");
            continue;
         }
         DataRow row = dataTableBulkOperations.NewRow();
         row[1] = deviceId;
         row[2] = protocolInstanceId;
         row[3] = val;
         dataTableBulkOperations.Rows.Add(row);
      }
      }
      finally
      {
         locker.ExitReadLock();
      }

      Log.Debug($"Inserting {dataTableBulkOperations.Rows.Count} new DeviceToApiDeviceIds");
      dataTableBulkOperations.AcceptChanges();
      // No column mappings are set, so columns are matched by ordinal; this is why the DataTable
      // schema was read from the table itself.
      using (SqlBulkCopy bulkCopy = new(dbConnectionString))
      {
         bulkCopy.DestinationTableName = "DeviceToApiDeviceIds";
         await bulkCopy.WriteToServerAsync(dataTableBulkOperations);
      }
   }

   private async Task SyncUpToDbDeletedBatchAsync(IEnumerable<DeviceIdProtocolInstanceIdPair> myDirtyDeviceIds)
   {
      // Only DeviceId is used, so each record removes every protocol-instance row of that device.
      // Example: ids 9 and 12 give "IN (9,12)".
      var deviceIds = myDirtyDeviceIds.Select(x => x.DeviceId).ToList();

      // An empty batch returns early because "IN ()" is not valid SQL.
      if (deviceIds.Count == 0)
      {
         return;
      }

      string deviceIdList = string.Join(",", deviceIds);
      Log.Debug($"Deleting {deviceIds.Count} Devices Internal Data");
      await SQLHelper.ExecQueryAsync(
         dbConnectionString,
         $"DELETE [DeviceToApiDeviceIds] WHERE [DeviceId] IN ({deviceIdList})");
   }

   private async Task SyncUpToDbModifiedBatchAsync(IEnumerable<DeviceIdProtocolInstanceIdPair> myDirtyDeviceIds)
   {
      dataTableBulkOperations.Clear();
      // Column 0 gets a 1-based counter per batch, for example 1, 2, 3 for three rows.
      int index = 1;
      locker.EnterReadLock();
      try
      {
      foreach ((int deviceId, int protocolInstanceId) in myDirtyDeviceIds)
      {
         if (!data.TryGetValue(deviceId, out Dictionary<int, string> devicesPiMap)
            || !devicesPiMap.TryGetValue(protocolInstanceId, out string val)
            || string.IsNullOrEmpty(val))
         {
            Log.Error($"No iternal data found for deviceId {deviceId}. DB Sync not possible");
            continue;
         }
         DataRow row = dataTableBulkOperations.NewRow();
         row[0] = index++;
         row[1] = deviceId;
         row[2] = protocolInstanceId;
         row[3] = val;

         dataTableBulkOperations.Rows.Add(row);
      }
      }
      finally
      {
         locker.ExitReadLock();
      }

      // No UPDATE is sent when every pair was skipped.
      if (dataTableBulkOperations.Rows.Count == 0)
      {
         return;
      }

      Log.Debug($"Updating {dataTableBulkOperations.Rows.Count} Devices Internal Data...");
      dataTableBulkOperations.AcceptChanges();

      using (SqlConnection sqlConnection = new(dbConnectionString))
      {
         await sqlConnection.OpenAsync();

         // The rows go to the server as one table-valued parameter. ModifySql joins it on DeviceId
         // and ProtocolInstanceId to set ApiDeviceId, so the DataTable's columns must match the
         // user-defined table type named below.
         SqlCommand cmd = new(ModifySql, sqlConnection);
         var param = cmd.Parameters.AddWithValue("@TableParam", dataTableBulkOperations);
         param.SqlDbType = SqlDbType.Structured;
         param.TypeName = "dbo.DeviceToApiDeviceIdsUpdateDataType";

         await cmd.ExecuteNonQueryAsync();
         sqlConnection.Close();
      }
   }
}
