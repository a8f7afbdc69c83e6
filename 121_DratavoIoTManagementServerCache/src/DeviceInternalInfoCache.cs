/*
 * Keeps an in-memory two-way mapping between device ids, protocol instance ids and API device ids.
 * InitAsync loads it in full from the DeviceToApiDeviceIds table, and after that it changes only
 * in memory under a reader/writer lock. Each change records the affected pair in one of three
 * dirty sets (new, modified, deleted). SyncUpToDbAsync later drains those sets, reading the
 * current values under the read lock and writing them back by bulk insert, a DELETE statement and
 * a table-valued UPDATE. InitAsync must run first, because it sets the connection string and the
 * empty schema table that the write-back methods reuse.
 */
using System.Data;
using System.Text;
using Microsoft.Data.SqlClient;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.ResourceManagement;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Cache;

/// <summary>
/// Thread safe cache using a read/write lock.
///
/// Data will be get from the DB when needed, and added to this cache.
/// Data will be modified only locally, then periodically saved to the DB.
///
/// </summary>
public class DeviceInternalInfoCache : IDeviceInternalInfoCache
{


  /// <summary>
  /// Set by InitAsync; every database call in this class uses it.
  /// </summary>
  private string dbConnectionString;
  // maps it to 2 other dictionaries
  // from deviceId to the protocol instance id to the Api Device ID
  // and from Api Device ID back to device id.

  private Dictionary<int, Dictionary<int, string>> data = new Dictionary<int, Dictionary<int, string>>();
  /// <summary>
  /// Index keyed by API device id; when the same API device id is set again for another device, the
  /// later device wins.
  /// </summary>
  private Dictionary<string, int> reverse = new Dictionary<string, int>();
  /// <summary>
  /// Guards data and reverse only; the dirty sets below take their own lock on each add.
  /// </summary>
  private ReaderWriterLockSlim locker = new ReaderWriterLockSlim();


  /// <summary>
  /// Pairs whose API device id changed; flushed last, and its flushed pairs supply the device ids
  /// returned by SyncUpToDbAsync.
  /// </summary>
  private DoubleBufferedCacheHash<DeviceIdProtocolInstanceIdPair> DirtyDevicesInternalModified;
  /// <summary>
  /// Pairs that have no database row yet; written by bulk insert.
  /// </summary>
  private DoubleBufferedCacheHash<DeviceIdProtocolInstanceIdPair> DirtyDevicesInternalNew;
  /// <summary>
  /// Devices whose database rows must all be removed; the delete matches on DeviceId alone.
  /// </summary>
  private DoubleBufferedCacheHash<DeviceIdProtocolInstanceIdPair> DirtyDevicesInternalDeleted;


  /// <summary>
  /// Empty copy of the DeviceToApiDeviceIds layout, filled and cleared by both the insert and the
  /// update batch methods, so those two must not run at the same time; SyncUpToDbAsync awaits its
  /// flushes one after another.
  /// </summary>
  private DataTable dataTableBulkOperations;

  private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


  public DeviceInternalInfoCache(ITelemetryService telemetryService, IResourceTracker resourceTracker)
  {
    DirtyDevicesInternalModified = new DoubleBufferedCacheHash<DeviceIdProtocolInstanceIdPair>("DirtyDevicesInternalModified", telemetryService, resourceTracker);
    DirtyDevicesInternalNew = new DoubleBufferedCacheHash<DeviceIdProtocolInstanceIdPair>("DirtyDevicesInternalNew", telemetryService, resourceTracker);
    DirtyDevicesInternalDeleted = new DoubleBufferedCacheHash<DeviceIdProtocolInstanceIdPair>("DirtyDevicesInternalDeleted", telemetryService, resourceTracker);
  }

  public async Task InitAsync(string dbConnectionString)
  {
    this.dbConnectionString = dbConnectionString;
    // TOP 0 returns only the column layout, giving a table whose columns line up with the
    // destination for SqlBulkCopy and for the update parameter.
    dataTableBulkOperations = await SQLHelper.ExecQueryDataTableAsync(dbConnectionString, "SELECT TOP 0 * FROM [DeviceToApiDeviceIds]");

    using SqlConnection sqlConnection = new SqlConnection(dbConnectionString);
    await sqlConnection.OpenAsync();
    // Runs without taking locker, so nothing else may use the cache until InitAsync completes.
    SqlDataReader reader = await new SqlCommand("SELECT [DeviceId], [ProtocolInstanceId], [ApiDeviceId] FROM [DeviceToApiDeviceIds]", sqlConnection).ExecuteReaderAsync();
      
    while (await reader.ReadAsync())
    {
      int id = reader.GetInt32(0);
      Dictionary<int, string> protocolMap = data.GetOrAdd(id, _ => new Dictionary<int, string>());
      int pId = reader.GetInt32(1);
      string rid = reader.GetString(2);
      // TryAdd keeps the first row read when the table holds a repeated (DeviceId,
      // ProtocolInstanceId) or ApiDeviceId, instead of throwing; loaded rows are not marked dirty
      // because they already exist in the database.
      protocolMap.TryAdd(pId, rid);
      reverse.TryAdd(rid, id);
    }

    await reader.CloseAsync();
  }

  public void SetApiDeviceIdForProtocolInstance(int deviceId, int pInstanceId, string apiDeviceId)
  {
    // Zero or negative ids and blank API ids are logged and ignored, leaving the cache unchanged.
    if (deviceId <= 0 || pInstanceId <= 0 || string.IsNullOrWhiteSpace(apiDeviceId))
    {
      Log.Error($"Trying to save invalid ApiDeviceId mapping. DeviceId: {deviceId}, Protocol Instance Id: {pInstanceId}, Api Device Id {apiDeviceId}");
      return;
    }

    locker.EnterWriteLock();
    try
    {
      if (data.TryGetValue(deviceId, out Dictionary<int, string> thisDevice))
      {
        UpsertIntoDeviceApiMapTrackChanges(thisDevice, deviceId, pInstanceId, apiDeviceId);
      }
      else
      {
        // A device not seen before gets its own map, and its pair is queued as new.
        data[deviceId] = new Dictionary<int, string>() { { pInstanceId, apiDeviceId } };
        DirtyDevicesInternalNew.AddItem(new DeviceIdProtocolInstanceIdPair (deviceId, pInstanceId));
      }

      // Repoints the API id to this device even when the forward mapping was unchanged.
      reverse[apiDeviceId] = deviceId;
      Log.Debug($"setting info (deviceId {deviceId}, protocolInstanceID {pInstanceId} to apiDeviceId {apiDeviceId})");
        
    }
    finally
    {
      locker.ExitWriteLock();
    }
  }
    
  /// <summary>
  /// Moves every protocol-instance mapping of deviceIdExtra onto deviceIdKeep, then drops
  /// deviceIdExtra and queues it for deletion; an unknown deviceIdExtra is a no-op. Example: keep
  /// {1:"a"} and extra {1:"b", 2:"c"} leave keep {1:"b", 2:"c"}, with (keep,1) queued as modified
  /// and (keep,2) as new.
  /// </summary>
  public void MergeDevicesInternalIds(int deviceIdKeep, int deviceIdExtra)
  {
    locker.EnterWriteLock();
    try
    {
      if (!data.TryGetValue(deviceIdExtra, out Dictionary<int, string> extraMap))
      {
        return;
      }

      if (extraMap.Count == 0)
      {
        data.Remove(deviceIdExtra);
        // An empty map still has its database rows removed through the deleted set.
        reverse.RemoveWhere(kvp => kvp.Value == deviceIdExtra);
        DirtyDevicesInternalDeleted.AddItem(new DeviceIdProtocolInstanceIdPair(deviceIdExtra));
        return;
      }

      // Creates deviceIdKeep if absent; in that case every moved pair is queued as new.
      Dictionary<int, string> mapKeep = data.GetOrAdd(deviceIdKeep, _ => new Dictionary<int, string>());

      foreach (var (pInstanceId, apiDeviceId) in extraMap)
      {
        UpsertIntoDeviceApiMapTrackChanges(mapKeep, deviceIdKeep, pInstanceId, apiDeviceId);
        reverse[apiDeviceId] = deviceIdKeep;
      }
      

      data.Remove(deviceIdExtra);
      // Also clears reverse entries still pointing at deviceIdExtra, such as an old API id whose
      // forward mapping was later replaced.
      reverse.RemoveWhere(kvp => kvp.Value == deviceIdExtra);
      // Deletions are flushed before new rows, so a device id deleted here and set again later is
      // inserted afresh rather than wiped.
      DirtyDevicesInternalDeleted.AddItem(new DeviceIdProtocolInstanceIdPair(deviceIdExtra));
      Log.Debug($"merged {deviceIdExtra} into {deviceIdKeep}");

    }
    finally
    {
      locker.ExitWriteLock();
    }
  }

  /// <summary>
  /// Writes the mapping and queues the pair as new or modified; an identical existing value queues
  /// nothing. Callers must hold the write lock.
  /// </summary>
  private void UpsertIntoDeviceApiMapTrackChanges(Dictionary<int, string> targetMapForDevice, int deviceId, int protocolInstanceId, string apiDeviceId)
  {
    if (!targetMapForDevice.TryGetValue(protocolInstanceId, out var oldApiDeviceId))
    {
      // new mapping
      DirtyDevicesInternalNew.AddItem(new DeviceIdProtocolInstanceIdPair(deviceId, protocolInstanceId));
    }
    else if (oldApiDeviceId != apiDeviceId)
    {
      // mapping was changed
      DirtyDevicesInternalModified.AddItem(new DeviceIdProtocolInstanceIdPair(deviceId, protocolInstanceId));
    }
    else
    {
      // old mapping was the same, abort
      return;
    }
      
    targetMapForDevice[protocolInstanceId] = apiDeviceId; 

  }

  /// <summary>
  /// Returns null for invalid ids, an unknown device or an unknown protocol instance.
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
      if (data.TryGetValue(deviceId, out Dictionary<int, string> dataDeviceId))
      {
        return dataDeviceId.GetValueOrDefault(pInstanceId);
      }
      return null;
    }
    finally
    {
      locker.ExitReadLock();
    }
  }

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
      // -1 marks an unknown API id, the same value returned for blank input.
      int deviceId = reverse.GetValueOrDefault(apiDeviceId, -1);
      Log.Debug($"looking up Api Device Id {apiDeviceId} is deviceId {deviceId}");
      return deviceId;
    }
    finally
    {
      locker.ExitReadLock();
    }
  }

  public override string ToString()
  {
    locker.EnterReadLock();
    try
    {
      // An empty cache yields an empty string rather than the header line.
      if (data.Count == 0 && reverse.Count == 0)
      {
        return string.Empty;
      }
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("DeviceInternalInfoCache");
      foreach (KeyValuePair<int, Dictionary<int, string>> kvp in data)
      {
        foreach (KeyValuePair<int, string> kvp2 in kvp.Value)
        {
          sb.AppendLine($"DeviceId: {kvp.Key} - ProtocolInstanceId: {kvp2.Key} - ApiDeviceId: {kvp2.Value}");
        }
      }

      sb.AppendLine("reverse:");
      foreach (KeyValuePair<string, int> kvp in reverse)
      {
        sb.AppendLine($"apiDeviceId: {kvp.Key}   deviceId: {kvp.Value}");
      }

      return sb.ToString();
    }
    finally
    {
      locker.ExitReadLock();
    }
  }


  public virtual async Task<List<int>> SyncUpToDbAsync(ICacheSyncScheduler cacheSyncScheduler)
  {
    // The order is Deleted, then New, then Modified. Any failure rethrows and skips the later
    // flushes.
    await DirtyDevicesInternalDeleted.FlushAsync(SyncUpToDbDeletedBatchAsync, Log, cacheSyncScheduler);

    await DirtyDevicesInternalNew.FlushAsync(SyncUpToDbNewBatchAsync, Log, cacheSyncScheduler);

    // Used later to update the LastConnectedHost in the Devices table
    List<DeviceIdProtocolInstanceIdPair> updatedIds = await DirtyDevicesInternalModified.FlushAsync(SyncUpToDbModifiedBatchAsync, Log, cacheSyncScheduler);

    // Example: modified pairs (3,1), (3,2) and (4,1) give [3, 4].
    return updatedIds.Select(x => x.DeviceId).Distinct().ToList();
  }

  /// <summary>
  /// This reads data under the read lock of locker, so the values written are those present at flush time,
  /// not at the time they were queued.
  /// </summary>
  private async Task SyncUpToDbNewBatchAsync(IEnumerable<DeviceIdProtocolInstanceIdPair> myDirtyDeviceIds)
  {
    // Clearing first drops rows left over from the previous batch, whether it was an insert or an
    // update.
    dataTableBulkOperations.Clear();

    locker.EnterReadLock();
    try
    {
    foreach (var (deviceId, pId) in myDirtyDeviceIds)
    {
      // Pairs whose mapping has vanished since being queued, for example after a merge removed the
      // device, are logged and skipped.
      if (!data.TryGetValue(deviceId, out Dictionary<int, string> deviceMap) || !deviceMap.TryGetValue(pId, out string apiDeviceId) || string.IsNullOrEmpty(apiDeviceId))
      {
        Log.Error($"No iternal data found for deviceId {deviceId}. DB Sync not possible");
        continue;
      }

      DataRow row = dataTableBulkOperations.NewRow();
      // Columns are filled by position, and column 0 is left unset here.
      row[1] = deviceId;
      row[2] = pId;
      row[3] = apiDeviceId;

      dataTableBulkOperations.Rows.Add(row);
    }
    }
    finally
    {
      locker.ExitReadLock();
    }

    Log.Debug($"Inserting {dataTableBulkOperations.Rows.Count} new DeviceToApiDeviceIds");

    dataTableBulkOperations.AcceptChanges();
    using SqlBulkCopy bulkCopy = new SqlBulkCopy(dbConnectionString);
    bulkCopy.DestinationTableName = "DeviceToApiDeviceIds";
      
    await bulkCopy.WriteToServerAsync(dataTableBulkOperations);
  }

  private async Task SyncUpToDbDeletedBatchAsync(IEnumerable<DeviceIdProtocolInstanceIdPair> myDirtyDeviceIds)
  {
    // Only DeviceId is used, so every protocol instance of a listed device is removed.
    List<int> wantedIds = myDirtyDeviceIds.Select(x => x.DeviceId).ToList();

    if (wantedIds.Count == 0)
    {
      return;
    }

    // Example: ids 3 and 9 produce IN (3,9).
    var allIDsCommaSeparatedStr = string.Join(",", wantedIds);

    Log.Debug($"Deleting {wantedIds.Count} Devices Internal Data");
    await SQLHelper.ExecQueryAsync(dbConnectionString, $"DELETE [DeviceToApiDeviceIds] WHERE [DeviceId] IN ({allIDsCommaSeparatedStr})");

  }

  private async Task SyncUpToDbModifiedBatchAsync(IEnumerable<DeviceIdProtocolInstanceIdPair> myDirtyDeviceIds)
  {
    dataTableBulkOperations.Clear();

    // Numbers the added rows 1, 2, 3 and so on; skipped pairs use no number.
    int rowCounter = 1;

    locker.EnterReadLock();
    try
    {
    foreach (var (deviceId, pInstanceId) in myDirtyDeviceIds)
    {
      // Same skip rule as the insert batch; the value written is the one current at flush time,
      // not at queue time.
      if (!data.TryGetValue(deviceId, out Dictionary<int, string> deviceMap) || !deviceMap.TryGetValue(pInstanceId, out string apiDeviceId) || string.IsNullOrEmpty(apiDeviceId))
      {
        Log.Error($"No iternal data found for deviceId {deviceId}. DB Sync not possible");
        continue;
      }

      DataRow row = dataTableBulkOperations.NewRow();
      row[0] = rowCounter++;
      row[1] = deviceId;
      row[2] = pInstanceId;
      row[3] = apiDeviceId;

      dataTableBulkOperations.Rows.Add(row);
    }
    }
    finally
    {
      locker.ExitReadLock();
    }

    // When every pair was skipped, no connection is opened.
    if (dataTableBulkOperations.Rows.Count == 0)
    {
      return;
    }
    Log.Debug($"Updating {dataTableBulkOperations.Rows.Count} Devices Internal Data...");
    dataTableBulkOperations.AcceptChanges();

    //so turns out that when you provide parameters it needs properties in your DataTable class that are not mentioned in your table schema attributes, so I found another way to provide customized type as a table parameter

    using SqlConnection sqlConnection = new SqlConnection(dbConnectionString);
    await sqlConnection.OpenAsync();
    SqlCommand sqlCommand = new SqlCommand(ModifySql, sqlConnection);
    // Passes the filled table as a table-valued parameter of the named SQL type, so its columns
    // must match that type.
    SqlParameter SqlParameter = sqlCommand.Parameters.AddWithValue("@TableParam", dataTableBulkOperations);
    SqlParameter.SqlDbType = SqlDbType.Structured;
    SqlParameter.TypeName = "dbo.DeviceToApiDeviceIdsUpdateDataType";
    await sqlCommand.ExecuteNonQueryAsync();
    sqlConnection.Close();
  }


  /// <summary>
  /// Changes only rows that already exist for the same DeviceId and ProtocolInstanceId; a modified
  /// pair with no database row changes nothing.
  /// </summary>
  private const string ModifySql = """
                                   UPDATE x SET [ApiDeviceId] = u.ApiDeviceId
                                   FROM DeviceToApiDeviceIds x 
                                   JOIN @TableParam u
                                   ON u.DeviceId = x.DeviceId
                                      AND u.ProtocolInstanceId = x.ProtocolInstanceId
                                   """;

  /// <summary>
  /// ProtocolInstanceId defaults to 0 for deletion entries, which carry only a device id.
  /// </summary>
  private record struct DeviceIdProtocolInstanceIdPair(int DeviceId, int ProtocolInstanceId = 0);

}
