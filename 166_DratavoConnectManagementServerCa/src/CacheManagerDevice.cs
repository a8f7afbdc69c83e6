/*
 * Keeps an in-memory copy of every device row and of every device's state property values, answers
 * reads from it, and writes changes back to SQL Server in batches. InitAsync loads the Devices,
 * DeviceStateProperties, DeviceTypes and DeviceStateValues tables, builds the internal-id index
 * and prepares the device update script. After that, mutators change the dictionaries and record
 * the affected ids in double-buffered dirty sets. The sync orchestrator then calls
 * SyncBackBufferAsync, which flushes each set's back buffer through a matching bulk insert, update
 * or delete, in a fixed order. State property names are mapped to integer ids, and the per-device
 * state is guarded by locks on the state dictionary and on each device's state object.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.DataStructures;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Cache.Orchestration;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.Telemetry;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Microsoft.Data.SqlClient;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.Common.ResourceManagement;
using System.Collections.Concurrent;

namespace Dratavo.Connect.ManagementServer.Cache;

/// <summary>
/// Device cache driven by the base orchestrator-driven manager, which works on the eight dirty sets
/// listed in Caches. InitAsync must complete before any other member is used, because it fills the
/// caches, the schema table, the update script and the dependencies that the sync methods read.
/// </summary>
public class CacheManagerDevice : OrchestratorDrivenCachesManager<int>, ICacheManagerDevice
{
    /// <summary>
    /// Receives InitAsync's connection string and schedulers at the end of initialization. The
    /// api-device-id methods below simply forward to it.
    /// </summary>
    private readonly IDeviceInternalInfoCache deviceInternalInfoCache;
    /// <summary>
    /// Device rows keyed by device id. Getters that use the indexer throw KeyNotFoundException for
    /// an unknown id, while the TryGetValue getters return a default instead.
    /// </summary>
    private ConcurrentDictionary<int, CachedDevice> CachedDevices { get; } = new();
    /// <summary>
    /// One internal id can map to several device ids, so each value is a list. The lists are plain
    /// List&lt;int&gt; objects that are changed in place by AddDeviceByTemplate and DeleteDevices.
    /// </summary>
    private ConcurrentDictionary<string, List<int>> InternalIdToDeviceIdsMap { get; } = new();
    /// <summary>
    /// Ids of devices created in memory by AddDeviceByTemplate that still need a row inserted into
    /// Devices on the next sync.
    /// </summary>
    private readonly DoubleBufferedCacheHash<int> DirtyDevicesNew;
    /// <summary>
    /// Ids of cached devices whose row must be rewritten through the table-valued update on the
    /// next sync.
    /// </summary>
    private readonly DoubleBufferedCacheHash<int> DirtyDevicesModified;
    /// <summary>
    /// Device ids to delete from Devices. DeleteDevices adds every requested id to it, whether or
    /// not the id was cached.
    /// </summary>
    private readonly DoubleBufferedCacheHash<int> DirtyDevicesDeleted;
    /// <summary>
    /// Holds user ids rather than device ids. Its flush only reports them to the sync results and
    /// writes nothing to the database.
    /// </summary>
    private readonly DoubleBufferedCacheHash<int> UsersModifiedDevices;
    /// <summary>
    /// Two-way map between state property name and property id. It is used to translate names to
    /// ids on writes and ids back to names on reads.
    /// </summary>
    private readonly BiDictionary<string, int> propNameToIdMap = new();
    /// <summary>
    /// Source type of each property id, derived from the name prefix by
    /// ExtractPropertySourceTypeByName. It decides whether a change is persisted to
    /// DeviceStateValues and which properties a plain state copy returns.
    /// </summary>
    private readonly BiGroupDictionary<int, DeviceStatePropertySourceType> propIdToSource = new();
    /// <summary>
    /// A plain Dictionary, so every lookup, insert and removal is done while holding a lock on this
    /// instance. Property access inside one state is then locked separately.
    /// </summary>
    private Dictionary<int, CachedDeviceState> cachedDeviceStates = new();
    /// <summary>
    /// Schema-only table whose columns follow the Devices table order. Both device flushes reuse it
    /// and fill rows by column position, so their field order has to match the table's columns.
    /// </summary>
    private DataTable dtDevicesBulk;
    private string modifyDevicesSQL;
    private string DbConnectionString;
    private IDeviceInfoResolver deviceInfoResolver;
    private ICacheSyncScheduler cacheSyncScheduler;
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Highest property id seen so far. AddNewStateProperty pre-increments it, so with existing ids
    /// 1..41 the next new property gets id 42.
    /// </summary>
    private int maxPropId;
    /// <summary>
    /// Device ids with state values to insert or update in DeviceStateValues. Only changes to
    /// Device-sourced properties add an id here.
    /// </summary>
    private readonly DoubleBufferedCacheHash<int> dirtyDeviceStatesNewOrModified;
    /// <summary>
    /// Device ids whose DeviceStateValues rows must all be deleted. It is filled by DeleteDevices.
    /// </summary>
    private readonly DoubleBufferedCacheHash<int> dirtyDeviceStatesDeleted;
    /// <summary>
    /// Property ids whose values and property definition rows must be deleted. DeleteProperties
    /// only queues ids whose source is not Synthetic.
    /// </summary>
    private readonly DoubleBufferedCacheHash<int> dirtyDevicePropertiesDeleted;
    /// <summary>
    /// Pairs of name and id for property definitions to bulk-insert into DeviceStateProperties. It
    /// is a list rather than a hash, so insertion order is kept.
    /// </summary>
    private readonly DoubleBufferedCacheList<(string, int)> dirtyDevicePropertiesNew;
    /// <summary>
    /// Reusable table with columns Id, propertyId, deviceId, value. The state flush fills only
    /// positions 1 to 3 and leaves Id empty.
    /// </summary>
    private DataTable localTempTableNewStateValues;
    /// <summary>
    /// The eight dirty sets, handed to the base class as one group.
    /// </summary>
    protected override IEnumerable<IOrchestratorDrivenCache> Caches { get; }
    protected override string Name => nameof(CacheManagerDevice);
    /// <summary>
    /// Raised once per UpdateDeviceState call with every property whose value changed in that call.
    /// It is not raised when nothing changed or when nobody has subscribed.
    /// </summary>
    public event Action<IReadOnlyList<(int deviceId, string propName, string newValue, int? userId)>>? OnDevicePropertyDirtyChanged;

    /// <summary>
    /// Only creates the dirty sets and stores the info cache. Connection string, resolver and
    /// scheduler stay null until InitAsync assigns them.
    /// </summary>
    public CacheManagerDevice(ITelemetryService telemetryService, IResourceTracker resourceTracker, IDeviceInternalInfoCache deviceInternalInfoCache)
    {
        DirtyDevicesNew = new DoubleBufferedCacheHash<int>(nameof(DirtyDevicesNew), telemetryService, resourceTracker);
        DirtyDevicesModified = new DoubleBufferedCacheHash<int>(nameof(DirtyDevicesModified), telemetryService, resourceTracker);
        DirtyDevicesDeleted = new DoubleBufferedCacheHash<int>(nameof(DirtyDevicesDeleted), telemetryService, resourceTracker);
        UsersModifiedDevices = new DoubleBufferedCacheHash<int>(nameof(UsersModifiedDevices), telemetryService, resourceTracker);
        dirtyDevicePropertiesNew = new DoubleBufferedCacheList<(string, int)>(nameof(dirtyDevicePropertiesNew), telemetryService, resourceTracker);
        dirtyDeviceStatesNewOrModified = new DoubleBufferedCacheHash<int>(nameof(dirtyDeviceStatesNewOrModified), telemetryService, resourceTracker);
        dirtyDevicePropertiesDeleted = new DoubleBufferedCacheHash<int>(nameof(dirtyDevicePropertiesDeleted), telemetryService, resourceTracker);
        dirtyDeviceStatesDeleted = new DoubleBufferedCacheHash<int>(nameof(dirtyDeviceStatesDeleted), telemetryService, resourceTracker);
        // Every dirty set must appear here; a set left out of this list would still collect ids
        // but would not take part in the grouped sync handling.
        Caches =
        [
            DirtyDevicesNew,
            DirtyDevicesModified,
            DirtyDevicesDeleted,
            UsersModifiedDevices,
            dirtyDevicePropertiesNew,
            dirtyDeviceStatesNewOrModified,
            dirtyDevicePropertiesDeleted,
            dirtyDeviceStatesDeleted
        ];
        this.deviceInternalInfoCache = deviceInternalInfoCache;
    }

    /// <summary>
    /// Order matters. The Devices schema table must exist before any device flush, and devices must
    /// be loaded before the internal-id index is built from them. InitDeviceState may run a
    /// synchronous sync, which relies on the scheduler already assigned above. The update script is
    /// defined last, before any modified-device flush can run. Returns the highest device id found,
    /// or 0 when the Devices table is empty.
    /// </summary>
    public async Task<int> InitAsync(string dbConnectionString, IDeviceInfoResolver deviceInfoResolver, ICacheSyncScheduler cacheSyncScheduler, ICachesSyncOrchestrator<int> cacheSyncOrchestrator)
    {
        DbConnectionString = dbConnectionString;
        this.deviceInfoResolver = deviceInfoResolver;
        this.cacheSyncScheduler = cacheSyncScheduler;
        RegisterCachesSyncOrchestrator(cacheSyncOrchestrator);
        // TOP 0 returns no rows but gives the full column list and types of Devices. That is used
        // as the bulk-copy and table-valued-parameter layout.
        dtDevicesBulk = await SQLHelper.ExecQueryDataTableAsync(dbConnectionString, "SELECT TOP 0 * FROM [Devices]");
        // Returns the highest device id so the caller can continue numbering from it.
        var maxDeviceId = await InitializeCacheWithDbDataAsync(dbConnectionString);
        // Also registers property ids for every profile property and loads all stored state
        // values.
        await InitDeviceState();
        InitializeInternalIdsMap();
        // Receives the same connection string, scheduler and orchestrator that this cache uses.
        await deviceInternalInfoCache.InitAsync(DbConnectionString, cacheSyncScheduler, cacheSyncOrchestrator);

        // Must run before the first flush of DirtyDevicesModified, because
        // SyncUpToDBModifiedDevicesBulkAsync uses the script.
        DefineSqlScriptForUpdate();
        return maxDeviceId;
    }

    /// <summary>
    /// Groups the loaded device ids by internal id; two devices sharing one internal id end up in
    /// the same list. It runs only once, after the initial load.
    /// </summary>
    private void InitializeInternalIdsMap()
    {
        foreach (var (deviceId, device) in CachedDevices)
        {
            InternalIdToDeviceIdsMap.GetOrAdd(device.InternalId, _ => []).Add(deviceId);
        }
    }

    /// <summary>
    /// Reads every Devices row in ascending id order into CachedDevices and tracks the largest id.
    /// For example, ids 3, 5 and 7 give a result of 7. Nullable columns go through the helper
    /// converters so that DBNull becomes null.
    /// </summary>
    private async Task<int> InitializeCacheWithDbDataAsync(string dbConnectionString)
    {
        var maxDeviceId = 0;
        await using var sqlConnection = new SqlConnection(dbConnectionString);
        await sqlConnection.OpenAsync();
        // language=sql
        await using var cmdDevices = new SqlCommand("""

                        SELECT D.*
                        FROM Devices D
                        order by D.Id asc
                    
""", sqlConnection);
        // The reader is not in a using block; it is closed explicitly after the loop, and the
        // connection is disposed at the end of the method.
        var reader = await cmdDevices.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // For string columns, ToString on DBNull yields an empty string. The non-nullable
            // numeric and boolean columns go through Convert, which throws on DBNull.
            var device = new CachedDevice
            {
                Id = Convert.ToInt32(reader["id"]),
                Name = reader["name"].ToString()!,
                Description = reader["description"].ToString()!,
                DeviceTypeId = Convert.ToInt32(reader["DeviceTypeId"]),
                ProtocolAdapterId = ConvertNullableIntFromDatabase(reader, "ProtocolAdapterId"),
                ProtocolId = Convert.ToInt32(reader["ProtocolId"]),
                ProtocolInstanceId = ConvertNullableIntFromDatabase(reader, "ProtocolInstanceId"),
                InternalId = reader["internalId"].ToString()!,
                Approved = Convert.ToBoolean(reader["Approved"]),
                Deleted = Convert.ToBoolean(reader["Deleted"]),
                ApprovalDate = ConvertNullableDateTimeOffsetFromDatabase(reader, "ApprovalDate"),
                LastUpdate = ConvertNullableDateTimeOffsetFromDatabase(reader, "LastUpdate"),
                DiscoverDate = DateTimeOffset.Parse(reader["DiscoverDate"].ToString()!),
                Status = (DeviceStatus)Convert.ToInt32(reader["status"]),
                Fingerprint = reader["FingerPrint"].ToString()!,
                ActiveIpAddress = reader["ActiveIpAddress"].ToString()!,
                LastSeenTime = ConvertNullableDateTimeOffsetFromDatabase(reader, "LastSeenTime"),
                ConnectionStatus = (ConnectionStatus)Convert.ToInt32(reader["ConnectionStatus"]),
                LastConnectionCheckTime = ConvertNullableDateTimeOffsetFromDatabase(reader, "LastConnectionCheckTime"),
                LastConnectionUpdateTime = ConvertNullableDateTimeOffsetFromDatabase(reader, "LastConnectionUpdateTime"),
                RemoteControlPaId = ConvertNullableIntFromDatabase(reader, "RemoteControlPaId"),
                ComplianceStatus = (ComplianceStatus)Convert.ToInt32(reader["ComplianceStatus"]),
                NewFirmwareAvailable = Convert.ToBoolean(reader["NewFirmwareAvailable"]),
                UnenrolledManually = Convert.ToBoolean(reader["UnenrolledManually"])
            };
            // Indexer assignment, so a repeated id would overwrite the earlier entry rather than
            // fail.
            CachedDevices[device.Id] = device;
            if (device.Id > maxDeviceId)
            {
                maxDeviceId = device.Id;
            }
        }
        await reader.CloseAsync();
        return maxDeviceId;
    }

    /// <summary>
    /// Runs in four phases. It loads the property name-to-id map, registers any profile property
    /// still missing, syncs newly registered names at once, and then loads every stored state
    /// value. Finally it prepares the reusable temp table used by the state flush.
    /// </summary>
    private async Task InitDeviceState()
    {
        // get max propId
        var dtPropMap = await SQLHelper.ExecQueryDataTableAsync(DbConnectionString, "select * from DeviceStateProperties");
        // TryAdd keeps the first id seen for a name, while maxPropId still considers every row's
        // id.
        foreach (DataRow row in dtPropMap.Rows)
        {
            var propName = row["Name"].ToString()!;
            var id = Convert.ToInt32(row["Id"]);
            propNameToIdMap.TryAdd(propName, id);
            propIdToSource.TryAdd(id, ExtractPropertySourceTypeByName(propName));
            maxPropId = Math.Max(maxPropId, id);
        }

        // extract profile properties and create DeviceStateProperties for those that dont have it yet
        const string connectionString = "select DeviceProfile, StoredPropertyJsonProfile from DeviceTypes";
        // Collects property names from both profile columns of every device type. Any name not yet
        // mapped gets a new id through AddNewStateProperty, which also queues it for insertion
        // into DeviceStateProperties.
        var dt = await SQLHelper.ExecQueryDataTableAsync(DbConnectionString, connectionString);
        foreach (DataRow row in dt.Rows)
        {
            var ProfileProperty = ProfileRepresentation.Deserialize(row["DeviceProfile"].ToString()!);
            foreach (var prop in ProfileProperty.Properties)
            {
                var propName = prop.Key;
                if (!propNameToIdMap.ContainsByFirst(propName))
                {
                    AddNewStateProperty(propName);
                }
            }

            // Unlike the device profile above, the stored profile is checked for null before its
            // properties are read.
            var storedPropertyJsonProfile = ProfileRepresentation.Deserialize(row["StoredPropertyJsonProfile"].ToString()!);
            if (storedPropertyJsonProfile != null)
            {
                foreach (var prop in storedPropertyJsonProfile.Properties)
                {
                    var propName = prop.Key;
                    if (!propNameToIdMap.ContainsByFirst(propName))
                    {
                        AddNewStateProperty(propName);
                    }
                }
            }
        }

        #region sync new device propertiy names to DB (synchronous)
        // Runs a full sync immediately when profile properties were just registered, so their
        // definitions reach DeviceStateProperties during initialization instead of waiting for the
        // first scheduled sync.
        if(dirtyDevicePropertiesNew.BufferHasItems())
        {
            // Passes this manager's own flush, lock and switch callbacks, the same three steps the
            // orchestrator uses for a scheduled sync.
            await CacheSyncOrchestrator<int>.SyncCachesAsync(nameof(CacheManagerDevice), SyncBackBufferAsync, LockBuffers, SwitchBuffers);
        }
        #endregion

        // load device states
        var query = "SELECT PropertyId, DeviceId, [Value] from DeviceStateValues WITH (NOLOCK)";
        // A larger network packet size is appended to the connection string for this potentially
        // large full-table read.
        await using var connection = new SqlConnection(DbConnectionString + ";Packet Size=32767");
        await connection.OpenAsync();
        await using var cmd = new SqlCommand(query, connection);
        // SequentialAccess streams each row instead of buffering it whole.
        await using var reader = await cmd.ExecuteReaderAsync(CommandBehavior.SequentialAccess);
        // when CommandBehavior is SequentialAccess, values have to be read in order,
        // so the column indexes are looked up once here
        var indexPropertyId = reader.GetOrdinal("PropertyId");
        var indexDeviceId = reader.GetOrdinal("DeviceId");
        var indexValue = reader.GetOrdinal("Value");
        // Creates the state object for a device on its first row. For example, rows (propId 5,
        // device 12, "on") and (propId 6, device 12, "x") leave device 12 holding properties 5 and
        // 6.
        while (reader.Read())
        {
            var propId = reader.GetInt32(indexPropertyId);
            var deviceId = reader.GetInt32(indexDeviceId);
            var value = reader.GetString(indexValue);
            if (!cachedDeviceStates.TryGetValue(deviceId, out var cachedDeviceState))
            {
                cachedDeviceState = new CachedDeviceState(deviceId);
                cachedDeviceStates[deviceId] = cachedDeviceState;
            }
            // Written directly into the dictionary rather than through SetProp.
            cachedDeviceState.properties[propId] = value;
        }
        await connection.CloseAsync();

        // Clears the new and modified markers on every loaded state so values that already exist
        // in the database are not flushed again as new or modified.
        foreach (var (_, cachedDeviceState) in cachedDeviceStates)
        {
            cachedDeviceState.dirtyPropIdsModified.Clear();
            cachedDeviceState.dirtyPropIdsNew.Clear();
        }

        // Column positions 1 to 3 (propertyId, deviceId, value) are what
        // SyncUpToDBDirtyDeviceStatesNewOrModifiedAsync writes by index. The same column order
        // must match the bulk-copy target and the dbo.DeviceStateValuesType table type.
        localTempTableNewStateValues = new DataTable();
        var column = new DataColumn { DataType = Type.GetType("System.Int32"), ColumnName = "Id" };
        localTempTableNewStateValues.Columns.Add(column);
        column = new DataColumn { DataType = Type.GetType("System.Int32"), ColumnName = "propertyId" };
        localTempTableNewStateValues.Columns.Add(column);
        column = new DataColumn { DataType = Type.GetType("System.Int32"), ColumnName = "deviceId" };
        localTempTableNewStateValues.Columns.Add(column);
        column = new DataColumn { DataType = Type.GetType("System.String"), ColumnName = "value" };
        localTempTableNewStateValues.Columns.Add(column);
    }


    // The SQL script used to update all the devices in the Devices table in one single transaction.

    // language=sql
    private void DefineSqlScriptForUpdate()
    {


        // Updates existing Devices rows from the table-valued parameter, joined on Id. Ids without
        // a row in Devices are silently ignored, which is why new devices go through the bulk
        // insert instead.
        modifyDevicesSQL = @"
UPDATE D SET 
	name = u.Name,
	Description = u.Description,
	DeviceTypeId = u.DeviceTypeId,
	ProtocolAdapterId = u.ProtocolAdapterId,
	ProtocolId = u.ProtocolId,
	ProtocolInstanceId = u.ProtocolInstanceId,
	InternalId = u.InternalId,
	Approved = u.Approved,
	Deleted = u.Deleted,
	ApprovalDate = u.ApprovalDate,
	LastUpdate =  u.LastUpdate,
	DiscoverDate = u.DiscoverDate,
	Status = u.Status,
	Fingerprint = u.Fingerprint,
	ActiveIpAddress = u.ActiveIpAddress,
	LastSeenTime = u.LastSeenTime,
	ConnectionStatus = u.ConnectionStatus,
	LastConnectionCheckTime = u.LastConnectionCheckTime,
	LastConnectionUpdateTime= u.LastConnectionUpdateTime,
	RemoteControlPaId = u.RemoteControlPaId,
	ComplianceStatus = u.ComplianceStatus,
	NewFirmwareAvailable = u.NewFirmwareAvailable,
	UnenrolledManually = u.UnenrolledManually
FROM Devices D 
JOIN @TableParam u ON u.Id = D.Id";
    }

    # region public methods
    /// <summary>
    /// Returns true if a cached device with the given device ID exists.
    /// </summary>
    /// <param name="deviceId">ID of the device to find.</param>
    public bool GetDeviceExists(int deviceId)
    {
        // Checks only the in-memory dictionary; a device deleted in memory but not yet removed
        // from the database returns false.
        return CachedDevices.ContainsKey(deviceId);
    }

    /// <summary>
    /// Builds a pending device from a template. Status is EnrollmentFailed when the template's
    /// certificate has expired and Pending otherwise. ProtocolId falls back to 0 when there is no
    /// protocol definition, and DiscoverDate is taken from the current UTC time. The device is only
    /// in memory until the next sync inserts it.
    /// </summary>
    public void AddDeviceByTemplate(DeviceTemplate template)
    {
        var newCachedDevice = new CachedDevice
        {
            Id = template.DeviceId,
            InternalId = template.InternalId,
            ProtocolInstanceId = template.ProtocolInstance?.Id,
            ApprovalDate = null,
            Approved = false,
            Deleted = false,
            Description = string.Empty,
            DeviceTypeId = template.DeviceType?.Id,
            Name = template.Name,
            LastUpdate = null,
            ProtocolAdapterId = template.ProtocolAdapter?.Id,
            Status = template.IsCertExpired ? DeviceStatus.EnrollmentFailed : DeviceStatus.Pending,
            DiscoverDate = DateTimeOffset.UtcNow,
            ProtocolId = template.ProtocolDefinition?.Id ?? 0,
            Fingerprint = template.Fingerprint,
            ConnectionStatus = ConnectionStatus.Disconnected,
            LastConnectionCheckTime = null,
            LastConnectionUpdateTime = null,
            NewFirmwareAvailable = false,
            UnenrolledManually = false
        };
        // Indexer assignment, so an existing entry with the same id is replaced.
        CachedDevices[newCachedDevice.Id] = newCachedDevice;
        InternalIdToDeviceIdsMap.GetOrAdd(newCachedDevice.InternalId, _ => []).Add(newCachedDevice.Id);
        // Queues the row for the bulk insert in the next sync.
        DirtyDevicesNew.AddItem(newCachedDevice.Id);
    }

    #region find devices
    /// <summary>
    /// Returns the dictionary's live key collection rather than a copy.
    /// </summary>
    public IEnumerable<int> GetAllDeviceIds()
    {
        return CachedDevices.Keys;
    }

    /// <summary>
    /// Lazily yields ids of devices that are approved and not flagged deleted; the result is
    /// evaluated again on each enumeration.
    /// </summary>
    public IEnumerable<int> GetApprovedDeviceIds()
    {
        foreach (var (id, device) in CachedDevices)
        {
            if (device is { Approved: true, Deleted: false })
            {
                yield return id;
            }
        }
    }

    /// <summary>
    /// Deferred query; devices without a device type never match.
    /// </summary>
    public IEnumerable<int> GetDeviceByDeviceTypeIds(IReadOnlyCollection<int> deviceTypeIds)
    {
        return CachedDevices.Values
            .Where(x => x.DeviceTypeId.HasValue && deviceTypeIds.Contains(x.DeviceTypeId.Value))
            .Select(x => x.Id);
    }

    /// <summary>
    /// A device counts only when it is approved, not deleted, has a device type, and that type is
    /// licensed according to IsLicensedDeviceType.
    /// </summary>
    public int GetApprovedAndNotDeletedDevicesCount()
    {
        return CachedDevices.Values.Count(d =>
            d.Approved &&
            !d.Deleted &&
            d.DeviceTypeId.HasValue &&
            IsLicensedDeviceType(d.DeviceTypeId.Value));
    }

    /// <summary>
    /// An unknown device type id counts as unlicensed. A known type is licensed unless its internal
    /// id is on the exemption list.
    /// </summary>
    public bool IsLicensedDeviceType(int deviceTypeId)
    {
        var deviceType = deviceInfoResolver.GetDeviceTypeById(deviceTypeId);
        if (deviceType == null)
        {
            return false;
        }
        return !UnlicensedDevices.IsDeviceTypeExemptFromLicense(deviceType.InternalId);
    }

    public IEnumerable<IDevice> GetDeviceByIds(IEnumerable<int> ids)
    {
        // Ids with no cached device are dropped, the order of the found ones is kept, and the
        // query is deferred until it is enumerated.
        return ids.Select(id => (IDevice?)(CachedDevices.TryGetValue(id, out var d) ? d : null)).Where(x => x != null)!;
    }

    /// <summary>
    /// returns a copy of the cached device. Note Device.State will be null. 
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public CachedDevice? GetDeviceByIdCopy(int id)
    {
        if (!CachedDevices.TryGetValue(id, out CachedDevice? device))
        {
            return null;
        }

        // Field-by-field copy into a new object, so changes to the copy do not touch the cached
        // entry.
        return new CachedDevice
        {
            Id = device.Id,
            InternalId = device.InternalId,
            ProtocolInstanceId = device.ProtocolInstanceId,
            ApprovalDate = device.ApprovalDate,
            Approved = device.Approved,
            Deleted = device.Deleted,
            Description = device.Description,
            DeviceTypeId = device.DeviceTypeId,
            Name = device.Name,
            LastUpdate = device.LastUpdate,
            ProtocolAdapterId = device.ProtocolAdapterId,
            Status = device.Status,
            DiscoverDate = device.DiscoverDate,
            ProtocolId = device.ProtocolId,
            Fingerprint = device.Fingerprint,
            ConnectionStatus = device.ConnectionStatus,
            LastConnectionCheckTime = device.LastConnectionCheckTime,
            LastConnectionUpdateTime = device.LastConnectionUpdateTime,
            LastSeenTime = device.LastSeenTime,
            ActiveIpAddress = device.ActiveIpAddress,
            ComplianceStatus = device.ComplianceStatus,
            RemoteControlPaId = device.RemoteControlPaId,
            NewFirmwareAvailable = device.NewFirmwareAvailable,
            UnenrolledManually = device.UnenrolledManually
        };
    }

    /// <summary>
    /// Returns a new list holding a snapshot of the matching ids at the time of the call.
    /// </summary>
    public List<int> GetDeviceIdsWhere(Func<CachedDevice, bool> predicate)
    {
        var deviceIds = new List<int>();
        foreach (var (deviceId, device) in CachedDevices)
        {
            if (predicate(device))
            {
                deviceIds.Add(deviceId);
            }
        }
        return deviceIds;
    }

    public List<int> GetDeviceIdsByInternalId(string internalId)
    {
        // A known internal id returns the map's own list object, which later adds and removes will
        // also change. An unknown one returns a new empty list.
        return InternalIdToDeviceIdsMap.GetValueOrDefault(internalId, []);
    }

    //returns a subset of ids depending on the predicate
    public List<int> FilterDeviceIdsWhere(IEnumerable<int> ids, Func<CachedDevice, bool> predicate)
    {
        // Keeps input order and repeats; ids that are not cached are skipped without calling the
        // predicate.
        var deviceIds = new List<int>();
        foreach (var id in ids)
        {
            if (CachedDevices.TryGetValue(id, out var device) && predicate(device))
            {
                deviceIds.Add(id);
            }
        }
        return deviceIds;
    }

    public IDevice? GetDeviceById(int id)
    {
        return CachedDevices.TryGetValue(id, out var device) ? device : null;
    }

    /// <summary>
    /// Returns the first match in dictionary enumeration order, or null. The default of -1 excludes
    /// only a device whose id is -1.
    /// </summary>
    public int? GetDeviceIdByFingerprint(string fingerprint, int exceptDeviceId = -1)
    {
        foreach (var (deviceId, device) in CachedDevices)
        {
            if (deviceId != exceptDeviceId && device.Fingerprint == fingerprint)
            {
                return deviceId;
            }
        }

        return null;
    }
    #endregion

    #region commands

    //deletes a new device (which doesnt exist in the Devices table yet) 
    //OR...
    //deletes a batch of existing devices on server and marks them for deletion from the Devices table
    public void DeleteDevices(params int[] deviceIds)
    {
        // Removes each cached device and its internal-id link, and cancels any pending insert or
        // update for it. All requested ids, including unknown ones, are then queued for deletion
        // from Devices. Their state objects are removed too, with their state rows queued for
        // deletion.
        foreach (var id in deviceIds)
        {
            if (CachedDevices.TryGetValue(id, out var device))
            {
                // Removal happens after the lookup so the device's InternalId is still available
                // for the index cleanup below.
                CachedDevices.TryRemove(id, out _);
                if (InternalIdToDeviceIdsMap.TryGetValue(device.InternalId, out var deviceIdsForInternalId))
                {
                    deviceIdsForInternalId.Remove(id);
                }
            }

            // Cancelling a pending insert here means a device that was never flushed is not
            // inserted first. Its queued DELETE then matches no row.
            DirtyDevicesNew.RemoveItem(id);
            DirtyDevicesModified.RemoveItem(id);
        }

        DirtyDevicesDeleted.UnionWith(deviceIds);

        //remove device state
        lock (cachedDeviceStates)
        {
            // Removing the state and its pending state flag happen under the same lock. The state
            // flush also takes this lock, so it either sees the state or skips the id.
            for (var i = 0; i < deviceIds.Length; i++)
            {
                cachedDeviceStates.Remove(deviceIds[i]);
                dirtyDeviceStatesNewOrModified.RemoveItem(deviceIds[i]);
            }
        }
        dirtyDeviceStatesDeleted.UnionWith(deviceIds);
    }

    #endregion
    #endregion


    #region sync DB
    /// <summary>
    /// Flushes the back buffers in a fixed order. New devices are inserted before updates and
    /// deletes, and property definitions are written before the state values that use them.
    /// Property definition deletes and state deletes run last. The index counts completed steps;
    /// for example, 2 in the log means the deleted-devices flush failed. The exception is rethrown
    /// after logging.
    /// </summary>
    protected override async Task SyncBackBufferAsync(ICachesSyncResults<int> syncResults)
    {
        var index = 0;
        try
        {
            await DirtyDevicesNew.FlushBackBufferAsync(null, SyncUpToDBNewDevicesBulkAsync, cacheSyncScheduler);
            index++;
            // The first flush argument receives the flushed ids. Both the device-row updates and
            // the state changes add to this ModifiedDevices result set.
            var modifiedDevices = syncResults.GetResultHashSet(CacheContentTagId.ModifiedDevices);
            await DirtyDevicesModified.FlushBackBufferAsync(modifiedDevices.UnionWith, SyncUpToDBModifiedDevicesBulkAsync, cacheSyncScheduler);
            index++;
            await DirtyDevicesDeleted.FlushBackBufferAsync(null, SyncUpToDBBatchOfNewDevicesDeletedAsync, cacheSyncScheduler);
            index++;
            var modifiedUsers = syncResults.GetResultHashSet(CacheContentTagId.UserModifiedDevices);
            // The flushed user ids are only added to the UserModifiedDevices result set, and
            // nothing is written to the database here.
            await UsersModifiedDevices.FlushBackBufferAsync(modifiedUsers.UnionWith, _ => Task.CompletedTask/*done by the APIServer*/);
            index++;

            await dirtyDevicePropertiesNew.FlushBackBufferAsync(null, SyncUpToDBDirtyDevicePropertiesAsync, cacheSyncScheduler);
            index++;
            await dirtyDeviceStatesNewOrModified.FlushBackBufferAsync(modifiedDevices.UnionWith, SyncUpToDBDirtyDeviceStatesNewOrModifiedAsync, cacheSyncScheduler);
            index++;
            await dirtyDevicePropertiesDeleted.FlushBackBufferAsync(null, SyncUpToDBDirtyDevicePropertiesDeletedAsync, cacheSyncScheduler);
            index++;
            await dirtyDeviceStatesDeleted.FlushBackBufferAsync(null, SyncUpToDBDirtyDeviceStatesDeletedAsync, cacheSyncScheduler);
        }
        catch (Exception e)
        {
            Log.Error($"Failed to sync buffer index = {index}", e);
            throw;
        }
    }

    /// <summary>
    /// Deletes the given ids from Devices with a single statement whose IN list is built from the
    /// ids.
    /// </summary>
    private async Task SyncUpToDBBatchOfNewDevicesDeletedAsync(IEnumerable<int> myDirtyDeviceIds)
    {
        var commaSeparatedIdToDelete = string.Join(",", myDirtyDeviceIds);
        Log.Info($@"Deleting {myDirtyDeviceIds.Count()} Devices");

        await SQLHelper.ExecQueryAsync(
            DbConnectionString,
            $@"DELETE Devices where ID IN ({commaSeparatedIdToDelete})");
    }

    /// <summary>
    /// Fills the reused schema table by column position, in Devices column order (24 values, from
    /// Id at 0 to UnenrolledManually at 23), then bulk-copies the rows into Devices. Null values
    /// are written as DBNull.
    /// </summary>
    private async Task SyncUpToDBNewDevicesBulkAsync(IEnumerable<int> myDirtyDeviceIds)
    {
        dtDevicesBulk.Clear();

        foreach (var id in myDirtyDeviceIds)
        {
            // The indexer throws KeyNotFoundException if an id is no longer cached.
            var device = CachedDevices[id];
            var dr = dtDevicesBulk.NewRow();

            var fieldCount = 0;

            dr[fieldCount++] = device.Id;
            dr[fieldCount++] = device.Name;
            dr[fieldCount++] = device.Description;
            dr[fieldCount++] = device.DeviceTypeId is null ? DBNull.Value : device.DeviceTypeId;
            dr[fieldCount++] = device.ProtocolAdapterId is null ? DBNull.Value : device.ProtocolAdapterId;
            dr[fieldCount++] = device.ProtocolId;
            dr[fieldCount++] = device.ProtocolInstanceId is null ? DBNull.Value : device.ProtocolInstanceId;
            dr[fieldCount++] = device.InternalId;
            dr[fieldCount++] = device.Approved;
            dr[fieldCount++] = device.Deleted;
            dr[fieldCount++] = device.ApprovalDate is null ? DBNull.Value : device.ApprovalDate;
            dr[fieldCount++] = device.LastUpdate is null ? DBNull.Value : device.LastUpdate;
            dr[fieldCount++] = device.DiscoverDate;
            dr[fieldCount++] = device.Status;
            dr[fieldCount++] = device.Fingerprint;
            dr[fieldCount++] = device.ActiveIpAddress;
            dr[fieldCount++] = device.LastSeenTime is null ? DBNull.Value : device.LastSeenTime;
            dr[fieldCount++] = device.ConnectionStatus;
            dr[fieldCount++] = device.LastConnectionCheckTime is null ? DBNull.Value : device.LastConnectionCheckTime;
            dr[fieldCount++] = device.LastConnectionUpdateTime is null ? DBNull.Value : device.LastConnectionUpdateTime;
            dr[fieldCount++] = device.RemoteControlPaId is null ? DBNull.Value : device.RemoteControlPaId;
            dr[fieldCount++] = device.ComplianceStatus;
            dr[fieldCount++] = device.NewFirmwareAvailable;
            // The last column uses the counter without incrementing it, because no column follows.
            dr[fieldCount] = device.UnenrolledManually;

            dtDevicesBulk.Rows.Add(dr);
        }

        Log.Info($"Inserting {dtDevicesBulk.Rows.Count} new Devices");
        dtDevicesBulk.AcceptChanges();

        // No column mappings are set, so the bulk copy matches source and destination columns by
        // position.
        using var bulkCopy = new SqlBulkCopy(DbConnectionString)
        {
            DestinationTableName = "Devices"
        };

        await bulkCopy.WriteToServerAsync(dtDevicesBulk);
    }

    private async Task SyncUpToDBModifiedDevicesBulkAsync(IEnumerable<int> myDirtyDeviceIds)
    {
        dtDevicesBulk.Clear();

        foreach (var id in myDirtyDeviceIds)
        {
            var device = CachedDevices[id];
            var dr = dtDevicesBulk.NewRow();

            var fieldCounter = 0;

            dr[fieldCounter++] = device.Id;
            dr[fieldCounter++] = device.Name;
            dr[fieldCounter++] = device.Description;
            dr[fieldCounter++] = device.DeviceTypeId is null ? DBNull.Value : device.DeviceTypeId;
            dr[fieldCounter++] = device.ProtocolAdapterId is null ? DBNull.Value : device.ProtocolAdapterId;
            dr[fieldCounter++] = device.ProtocolId;
            dr[fieldCounter++] = device.ProtocolInstanceId is null ? DBNull.Value : device.ProtocolInstanceId;
            // Unlike the insert path, the nullable reference fields here fall back to DBNull when
            // null.
            dr[fieldCounter++] = device.InternalId ?? (object)DBNull.Value;
            dr[fieldCounter++] = device.Approved;
            dr[fieldCounter++] = device.Deleted;
            dr[fieldCounter++] = device.ApprovalDate is null ? DBNull.Value : device.ApprovalDate;
            dr[fieldCounter++] = device.LastUpdate is null ? DBNull.Value : device.LastUpdate;
            dr[fieldCounter++] = device.DiscoverDate;
            dr[fieldCounter++] = device.Status;
            dr[fieldCounter++] = device.Fingerprint ?? (object)DBNull.Value;
            dr[fieldCounter++] = device.ActiveIpAddress ?? (object)DBNull.Value;
            dr[fieldCounter++] = device.LastSeenTime is null ? DBNull.Value : device.LastSeenTime;
            dr[fieldCounter++] = device.ConnectionStatus;
            dr[fieldCounter++] = device.LastConnectionCheckTime is null ? DBNull.Value : device.LastConnectionCheckTime;
            dr[fieldCounter++] = device.LastConnectionUpdateTime is null ? DBNull.Value : device.LastConnectionUpdateTime;
            dr[fieldCounter++] = device.RemoteControlPaId is null ? DBNull.Value : device.RemoteControlPaId;
            dr[fieldCounter++] = device.ComplianceStatus;
            dr[fieldCounter++] = device.NewFirmwareAvailable;
            dr[fieldCounter] = device.UnenrolledManually;
            dtDevicesBulk.Rows.Add(dr);
        }

        if (dtDevicesBulk.Rows.Count > 0)
        {
            Log.Info($@"Updating {dtDevicesBulk.Rows.Count} Devices...");
            dtDevicesBulk.AcceptChanges();

            await using var connection = new SqlConnection(DbConnectionString);
            await connection.OpenAsync();

            var updDeviceCmd = new SqlCommand(modifyDevicesSQL, connection);
            var tvpParam = updDeviceCmd.Parameters.AddWithValue("@TableParam", dtDevicesBulk);
            // Structured marks the parameter as a table-valued parameter; TypeName must name an
            // existing user-defined table type on the server.
            tvpParam.SqlDbType = SqlDbType.Structured;
            tvpParam.TypeName = "dbo.DevicesUpdateDataType";

            await updDeviceCmd.ExecuteNonQueryAsync();

            await connection.CloseAsync();
        }
    }

    /// <summary>
    /// Bulk-copies the queued (name, id) pairs into DeviceStateProperties. The ids are written
    /// explicitly because they were assigned in memory by AddNewStateProperty.
    /// </summary>
    private async Task SyncUpToDBDirtyDevicePropertiesAsync(IEnumerable<(string propName, int propId)> properties)
    {
        var dt = new DataTable();
        var column = new DataColumn { DataType = Type.GetType("System.Int32"), ColumnName = "Id" };
        dt.Columns.Add(column);
        column = new DataColumn { DataType = Type.GetType("System.String"), ColumnName = "Name" };
        dt.Columns.Add(column);
        foreach (var prop in properties)
        {
            var row = dt.NewRow();
            row[0] = prop.propId;
            row[1] = prop.propName;
            dt.Rows.Add(row);
        }
        dt.AcceptChanges();
        using var bulkCopy = new SqlBulkCopy(DbConnectionString);
        bulkCopy.DestinationTableName = "DeviceStateProperties";
        await bulkCopy.WriteToServerAsync(dt);
    }

    /// <summary>
    /// Deletes the value rows before the property rows in one batch, so no DeviceStateValues row is
    /// left pointing at a deleted property.
    /// </summary>
    private async Task SyncUpToDBDirtyDevicePropertiesDeletedAsync(IEnumerable<int> propIds)
    {
        var commaSeparatedIdToDelete = string.Join(",", propIds);
        var query =
            $"delete DeviceStateValues where PropertyId in ({commaSeparatedIdToDelete}); delete DeviceStateProperties where Id in ({commaSeparatedIdToDelete}); ";
        Log.Info(query);
        await SQLHelper.ExecQueryAsync(DbConnectionString, query);
    }

    /// <summary>
    /// Removes every stored state value for the given devices.
    /// </summary>
    private async Task SyncUpToDBDirtyDeviceStatesDeletedAsync(IEnumerable<int> deviceIds)
    {
        var commaSeparatedIdToDelete = string.Join(",", deviceIds);
        var query = $"DELETE DeviceStateValues Where DeviceID in ({commaSeparatedIdToDelete}); ";
        Log.Info(query);
        await SQLHelper.ExecQueryAsync(DbConnectionString, query);
    }

    /// <summary>
    /// Runs two passes over the same device ids. The first inserts properties flagged as new with a
    /// bulk copy, skipping null values. The second updates properties flagged as modified through a
    /// table-valued join on device and property id, writing null values as empty strings. Each pass
    /// clears the device's dirty set while holding the lock on that set.
    /// </summary>
    private async Task SyncUpToDBDirtyDeviceStatesNewOrModifiedAsync(IEnumerable<int> deviceIds)
    {
        localTempTableNewStateValues.Clear();
        foreach (var deviceId in deviceIds)
        {
            // An id whose state was removed meanwhile is skipped. DeleteDevices removes the
            // id from this dirty set when it removes the state.
            CachedDeviceState? cachedDeviceState;
            lock (cachedDeviceStates)
            {
                if (!cachedDeviceStates.TryGetValue(deviceId, out cachedDeviceState))
                {
                    continue;
                }
            }
            // Locks the dirty set itself rather than the state object, so it is locked for reading
            // and then clearing it as one step.
            lock (cachedDeviceState.dirtyPropIdsNew)
            {
                foreach (var propId in cachedDeviceState.dirtyPropIdsNew)
                {
                    // An id in the new set is expected to have an entry in properties; the indexer
                    // throws if it does not.
                    if (cachedDeviceState.properties[propId] != null)
                    {
                        var newRow = localTempTableNewStateValues.NewRow();
                        newRow[1] = propId;
                        newRow[2] = deviceId;
                        newRow[3] = cachedDeviceState.properties[propId];
                        localTempTableNewStateValues.Rows.Add(newRow);
                    }
                    else
                    {
                        Log.Warn($"not saving new property {propId} of device {deviceId} because it is null");
                    }
                }
                // Cleared even when values were skipped, so a null value is logged once and not
                // retried.
                cachedDeviceState.dirtyPropIdsNew.Clear();
            }
        }

        if (localTempTableNewStateValues.Rows.Count > 0)
        {
            Log.Info($"{localTempTableNewStateValues.Rows.Count} new device states");
            localTempTableNewStateValues.AcceptChanges();
            using var bulkCopy = new SqlBulkCopy(DbConnectionString)
            {
                DestinationTableName = "DeviceStateValues"
            };
            await bulkCopy.WriteToServerAsync(localTempTableNewStateValues);
        }


        // Reuses the same table for the modified pass after its rows were already sent.
        localTempTableNewStateValues.Clear();
        foreach (var deviceId in deviceIds)
        {
            CachedDeviceState? cachedDeviceState;
            lock (cachedDeviceStates)
            {
                if (!cachedDeviceStates.TryGetValue(deviceId, out cachedDeviceState))
                {
                    continue;
                }
            }
            lock (cachedDeviceState.dirtyPropIdsModified)
            {
                foreach (var propId in cachedDeviceState.dirtyPropIdsModified)
                {
                    var value = cachedDeviceState.properties[propId];
                    if (value is null)
                    {
                        value = "";
                        Log.Warn($"updating property {propId} of device {deviceId} to '' instead of null");
                    }

                    var newRow = localTempTableNewStateValues.NewRow();
                    newRow[1] = propId;
                    newRow[2] = deviceId;
                    newRow[3] = value;
                    localTempTableNewStateValues.Rows.Add(newRow);
                }
                cachedDeviceState.dirtyPropIdsModified.Clear();
            }
        }

        if (localTempTableNewStateValues.Rows.Count > 0)
        {
            Log.Info($"{localTempTableNewStateValues.Rows.Count} modified device states");
            localTempTableNewStateValues.AcceptChanges();

            // Joined on both device id and property id; an entry with no existing
            // DeviceStateValues row updates nothing.
            var updateQuery = $@"UPDATE DSV SET value = u.value FROM DeviceStateValues DSV JOIN @TableParam u ON u.deviceId = DSV.DeviceId and u.propertyId = DSV.PropertyId";
            await using var conn = new SqlConnection(DbConnectionString);
            conn.Open();
            var cmd = new SqlCommand(updateQuery, conn);
            var tvpParam = cmd.Parameters.AddWithValue("@TableParam", localTempTableNewStateValues);
            tvpParam.SqlDbType = SqlDbType.Structured;
            tvpParam.TypeName = $@"dbo.DeviceStateValuesType";
            cmd.ExecuteNonQuery();
            conn.Close();
        }
    }
    #endregion

    #region device fields
    /// <summary>
    /// The missing-device fallbacks of these TryGetValue getters are null, Disconnected,
    /// EnrollmentFailed and -1, depending on the field.
    /// </summary>
    public DateTimeOffset? GetLastSuccessfulContactTime(int deviceId)
    {
        return CachedDevices.TryGetValue(deviceId, out var device) ? device.LastSeenTime : null;
    }

    public DateTimeOffset? GetLastConnectionUpdateTime(int deviceId)
    {
        return CachedDevices.TryGetValue(deviceId, out var device) ? device.LastConnectionUpdateTime : null;
    }

    public ConnectionStatus GetConnectionStatus(int deviceId)
    {
        return CachedDevices.TryGetValue(deviceId, out var device) ? device.ConnectionStatus : ConnectionStatus.Disconnected;
    }

    public DeviceStatus GetDeviceStatus(int deviceId)
    {
        return CachedDevices.TryGetValue(deviceId, out var device) ? device.Status : DeviceStatus.EnrollmentFailed;
    }

    public int GetProtocolId(int deviceId)
    {
        return CachedDevices.TryGetValue(deviceId, out var device) ? device.ProtocolId : -1;
    }

    public int? GetProtocolAdapterId(int deviceId)
    {
        return CachedDevices.TryGetValue(deviceId, out var device) ? device.ProtocolAdapterId : null;
    }

    public int? GetProtocolInstanceId(int deviceId)
    {
        return CachedDevices.TryGetValue(deviceId, out var device) ? device.ProtocolInstanceId : null;
    }

    /// <summary>
    /// This group of getters uses the indexer and throws KeyNotFoundException when the device is
    /// not cached.
    /// </summary>
    public string GetName(int deviceId)
    {
        return CachedDevices[deviceId].Name;
    }

    public bool GetApproved(int deviceId)
    {
        return CachedDevices[deviceId].Approved;
    }

    public bool GetDeleted(int deviceId)
    {
        return CachedDevices[deviceId].Deleted;
    }

    public DateTimeOffset? GetApprovalDate(int deviceId)
    {
        return CachedDevices[deviceId].ApprovalDate;
    }

    public DateTimeOffset GetDiscoverDate(int deviceId)
    {
        return CachedDevices[deviceId].DiscoverDate;
    }

    public DateTimeOffset? GetLastAttemptedContactTime(int deviceId)
    {
        return CachedDevices[deviceId].LastConnectionCheckTime;
    }

    public int? GetRemoteControlPaId(int deviceId)
    {
        return CachedDevices[deviceId].RemoteControlPaId;
    }

    public string GetDescription(int deviceId)
    {
        return CachedDevices[deviceId].Description;
    }

    public string GetActiveIpAddress(int deviceId)
    {
        return CachedDevices[deviceId].ActiveIpAddress;
    }

    public DateTimeOffset? GetLastStateUpdateTime(int deviceId)
    {
        return CachedDevices[deviceId].LastUpdate;
    }

    public int GetDeviceTypeId(int deviceId)
    {
        // Also throws InvalidOperationException when the device has no device type.
        return CachedDevices[deviceId].DeviceTypeId!.Value;
    }

    public ComplianceStatus GetComplianceStatus(int deviceId)
    {
        return CachedDevices[deviceId].ComplianceStatus;
    }

    public string GetInternalId(int deviceId)
    {
        return CachedDevices[deviceId].InternalId;
    }

    public string GetFingerprint(int deviceId)
    {
        return CachedDevices[deviceId].Fingerprint;
    }

    public bool GetNewFirmwareAvailable(int deviceId)
    {
        // Returns false both for an unknown device and for a device with no new firmware.
        return CachedDevices.TryGetValue(deviceId, out var device) && device.NewFirmwareAvailable;
    }

    /// <summary>
    /// Flags the device row for the next update flush and, when a user is given, records that user
    /// id for the sync results.
    /// </summary>
    private void SetDeviceDirty(int deviceId, int? userId)
    {
        DirtyDevicesModified.AddItem(deviceId);
        if (userId != null)
        {
            UsersModifiedDevices.AddItem(userId.Value);
        }
    }

    public string? GetApiDeviceId(int deviceId, int pInstanceId)
    {
        return deviceInternalInfoCache.GetApiDeviceId(deviceId, pInstanceId);
    }

    public int GetDeviceIdByApiDeviceId(string apiDeviceId)
    {
        return deviceInternalInfoCache.GetDeviceIdByApiDeviceId(apiDeviceId);
    }

    public string? GetActiveInternalIdForDevice(string apiDeviceId)
    {
        var deviceId = deviceInternalInfoCache.GetDeviceIdByApiDeviceId(apiDeviceId);
        // -1 from the info cache means no device; that becomes null here instead of being passed
        // to GetInternalId.
        return deviceId == -1 ? null : GetInternalId(deviceId);
    }

    public void SetApiDeviceIdForProtocolInstance(int deviceId, int pInstanceId, string apiDeviceId)
    {
        deviceInternalInfoCache.SetApiDeviceIdForProtocolInstance(deviceId, pInstanceId, apiDeviceId);
    }

    public void MergeDevicesInternalIds(int deviceIdKeep, int deviceIdExtra)
    {
        deviceInternalInfoCache.MergeDevicesInternalIds(deviceIdKeep, deviceIdExtra);
    }

    #endregion

    #region device states
    /// <summary>
    /// Assigns the next id, for example 43 when maxPropId is 42, and registers its source type from
    /// the name prefix. The pair is queued for the DeviceStateProperties bulk insert. The name is
    /// added to the two-way map with Add rather than TryAdd.
    /// </summary>
    public int AddNewStateProperty(string propertyName)
    {
        var nextId = ++maxPropId;
        propNameToIdMap.Add(propertyName, nextId);
        propIdToSource.Add(nextId, ExtractPropertySourceTypeByName(propertyName));
        dirtyDevicePropertiesNew.AddItem((propertyName, nextId));
        return nextId;
    }
    /// <summary>
    /// Inefficient API that will get a single device state prop. 
    /// if there are multiple device props to extract, client should instead 
    /// call GetDevices() and get all relevant devices as a whole, 
    /// then call device.TryGetProp(prop, out value)
    /// </summary>
    /// <param name="deviceId"></param>
    /// <param name="propName"></param>
    /// <param name="value"></param>
    /// <returns>false if device state has no properties</returns>
    public bool TryGetDeviceProp_Legacy(int deviceId, string propName, [NotNullWhen(true)] out string? value)
    {
        // The out value is empty rather than null on every false return.
        value = "";
        // An unknown property name returns false instead of creating a new property id.
        if (!propNameToIdMap.TryGetByFirst(propName, out var propId))
        {
            //PIB-1653 we return false for a device that doesnt have any state properties. Reason for this is if we
            //dont return false, the PA, after enrolling and discovery still misses a couple of state properties (like LastBoot)
            //and thus discovery wont be considered complete.
            //This is a temp fix to solve that issue, since we deprecate this API in 2.2
            return false;
        }

        CachedDeviceState? cachedDeviceState;
        lock (cachedDeviceStates)
        {
            // A device with no state object returns false; it gets one on its first state update.
            if (!cachedDeviceStates.TryGetValue(deviceId, out cachedDeviceState))
            {
                return false;
            }
        }

        // The lookup happens under the lock on the state object, which writers hold.
        lock (cachedDeviceState)
        {
            if (cachedDeviceState.properties.TryGetValue(propId, out var v))
            {
                value = v!;
                return true;
            }
        }

        return false;
    }

    public bool TryGetDeviceProp(IDevice device, string propName, [NotNullWhen(true)] out string? value)
    {
        // Values captured on the device object take priority, so the cached state is consulted
        // only when the device has no captured value for that name.
        if (device is DeviceWithCapturedProperties capturedDevice
            && capturedDevice.TryGetCapturedProperty(propName, out value))
        {
            return true;
        }
        return TryGetDeviceProp_Legacy(device.Id, propName, out value);
    }

    /// <summary>
    /// API for exposing state to public
    /// Note that value is deliberately null, if prop value is not specified. This is so to conform with the old ProtocolManager.
    /// </summary>
    /// <param name="deviceId"></param>
    /// <param name="propertyFilter">
    /// Let s be the captured property in prop names whose corresponding source type is deviceProperty **at the time this function is called**. 
    /// Only following cases can happen:
    /// 1) propertyFilter is null and s contains prop names across all source types: return all value in the snapshot for prop names in s
    /// 2) propertyFilter is null and s contains device prop names only: return value in the snapshot for prop names in s with corresponding source types
    ///    being device props
    /// 3) propertyFilter is not null: return value for prop names in s satisfying the predicate
    /// </param>
    /// <returns></returns>
    public StateLite? GetDeviceStateCopy(int deviceId, Predicate<string>? propertyFilter)
    {
        // Returns null when the device has no state object. With a null filter, only properties
        // whose source is Device are copied. With a filter, every source type is allowed and only
        // the filter decides. For example, properties "cpu" and "synthetic#last_update" give {cpu}
        // for a null filter and both for a filter that accepts everything.
        CachedDeviceState? cachedDeviceState;
        lock (cachedDeviceStates)
        {
            if (!cachedDeviceStates.TryGetValue(deviceId, out cachedDeviceState))
            {
                return null;
            }
        }

        StateLite state = new();
        lock (cachedDeviceState)
        {
            foreach (var (propId, value) in cachedDeviceState.properties)
            {
                // GetPropertySourceType throws if an id has no source entry.
                if (propertyFilter == null && GetPropertySourceType(propId) != DeviceStatePropertySourceType.Device)
                {
                    continue;
                }
                // Resolves the id back to its name for the returned property bag.
                var propName = propNameToIdMap.GetBySecond(propId);
                if (propertyFilter != null && !propertyFilter(propName))
                {
                    continue;
                }
                state.Properties[propName] = value;
            }
        }
        return state;
    }

    /// <summary>
    /// Each requested id gets an entry; devices without a state object are stored with a null value
    /// despite the non-null type.
    /// </summary>
    public Dictionary<int, StateLite> GetDeviceStatesCopy(List<int> deviceIds, Predicate<string>? propertyFilter)
    {
        var deviceIdToState = new Dictionary<int, StateLite>();
        if (deviceIds.Count == 0)
        {
            return deviceIdToState;
        }

        foreach (var id in deviceIds)
        {
            deviceIdToState[id] = GetDeviceStateCopy(id, propertyFilter)!;
        }
        return deviceIdToState;
    }

    /// <summary>
    /// Updates device state in memory. Note that this does not update
    /// the database; that will happen the next time SyncUpToDBAsync is called.
    /// </summary>
    /// <param name="deviceId">ID of the device to update.</param>
    /// <param name="properties">A property bag that contains the status values for the device.
    /// The keys are the property names as specified in the device DeviceTemplate document.</param>
    /// <param name="synthetics"></param>
    /// <param name="userId">(PXI-9299) allows clear and targeted cache invalidation by the apiTier.
    ///                      ManagementServer_DeviceStateDevice_CacheEntries have a new field: UserIdToNotify, which
    ///                      causes the server to send a "ClearCache" to the user currently denoted by Id. 
    ///                      The cache manager then calls this method to update the userId associated to device id in the cache DB, 
    ///                      or to nuke a pre-existing userId association.
    ///                      For all other intents and purpose, no changes are made to state properties.
    /// </param>
    /// <returns>the names of the properties whose value changed</returns>
    public HashSet<string> UpdateDeviceState(int deviceId, Dictionary<string, string> properties, SyntheticDTO synthetics = null, int? userId = null)
    {
        // Applies synthetic values first, then writes each property through AddPropLocal under the
        // state locks, registering unknown names as new property ids. If anything changed, it
        // stamps synthetic#last_update, sets LastUpdate and queues the device row and user id.
        // Subscribers are then notified once. Returns the names whose values changed; an unknown
        // device returns an empty set and changes nothing.
        List<(int, string, string, int?)>? notifyArg = null;
        // The notification list is only allocated when there is a subscriber, so notifyArg stays
        // null otherwise.
        if (OnDevicePropertyDirtyChanged != null)
        {
            notifyArg = [];
        }

        var anyChange = false;
        var now = DateTimeOffset.UtcNow;

        if (!CachedDevices.TryGetValue(deviceId, out var cachedDevice))
        {
            Log.Error($"Cached Device {deviceId} not found");
            return [];
        }
        if (synthetics != null)
        {
            // Synthetics change the device object. Any new synthetic properties are merged into
            // the property bag, overwriting entries that have the same key.
            var res = cachedDevice.ApplySynthetics(synthetics);
            // The bag is only replaced with an empty one on this branch, so a null bag without
            // synthetics stays null.
            properties ??= [];
            if (res.hasChanged)
            {
                anyChange = true;
            }
            if (res.newSynthProps != null)
            {
                foreach (var kvp in res.newSynthProps)
                {
                    properties[kvp.Key] = kvp.Value;
                }
            }
        }
        var propertiesChanged = new HashSet<string>();
        // Writes one property. SetProp returns true only when the stored value changed, and only
        // then is the change recorded and added to the notification list. Only Device-sourced
        // properties flag the device for the DeviceStateValues flush.
        void AddPropLocal(CachedDeviceState cachedDeviceState, string key, string val)
        {
            if (!propNameToIdMap.TryGetByFirst(key, out var propId))
            {
                propId = AddNewStateProperty(key);
            }
            if (cachedDeviceState.SetProp(propId, val))
            {
                anyChange = true;
                propertiesChanged.Add(key);
                notifyArg?.Add((deviceId, key, val, userId));
                // special case: add this to the list of propIds to save to DeviceStateValues table
                // there is code elsewhere to exclude any property whose name starts with "synthetic#"
                if (GetPropertySourceType(propId) == DeviceStatePropertySourceType.Device)
                {
                    dirtyDeviceStatesNewOrModified.AddItem(deviceId);
                }
            }
        }

        // A state object is created for a known device even when no property ends up being
        // written.
        lock (cachedDeviceStates)
        {
            if (!cachedDeviceStates.ContainsKey(deviceId))
            {
                cachedDeviceStates[deviceId] = new CachedDeviceState(deviceId);
            }
            // Null or empty properties skip the loop unless synthetics changed something.
            if (((properties?.Count ?? 0) > 0) || anyChange)
            {
                var cachedDeviceState = cachedDeviceStates[deviceId];
                lock (cachedDeviceState)
                {
                    // Reaching here with a null bag is impossible. anyChange can only be true if
                    // synthetics were given, and that branch replaced a null bag with an empty
                    // one.
                    foreach (var p in properties!) //properties is not null at this point
                    {
                        AddPropLocal(cachedDeviceState, p.Key, p.Value);
                    }
                    if (anyChange)
                    {
                        //this is required by other code to know when state changes in data management
                        //keep!
                        AddPropLocal(cachedDeviceState, "synthetic#last_update", now.ToString("o"));
                    }
                }
            }
        }
        if (anyChange)
        {
            cachedDevice.LastUpdate = now;
        }
        if (anyChange) // logic subject to change (14/10/2020)
        {
            // The device row is rewritten on the next sync because LastUpdate changed above.
            DirtyDevicesModified.AddItem(deviceId);
            if (userId.HasValue)
            {
                UsersModifiedDevices.AddItem(userId.Value);
            }
        }
        if (notifyArg?.Count > 0)
        {
            // Handler exceptions are logged and swallowed; the cache has already been updated by
            // this point, and the changed names are still returned.
            try
            {
                OnDevicePropertyDirtyChanged?.Invoke(notifyArg);
            }
            catch (Exception e)
            {
                Log.Error("Unhandled exception in the event handler.", e);
            }
        }

        return propertiesChanged;
    }

    /// <summary>
    /// Removes one property from one device in memory. GetByFirst on an unknown name, or the
    /// indexer on a device without state, throws. No dirty set is touched here.
    /// </summary>
    public void DeleteDeviceStateProperty(string propertyName, int deviceId)
    {
        var propId = propNameToIdMap.GetByFirst(propertyName);
        lock (cachedDeviceStates)
        {
            var cachedDeviceState = cachedDeviceStates[deviceId];
            if (cachedDeviceState.properties.ContainsKey(propId))
            {
                cachedDeviceState.RemoveProp(propId);
            }
        }
    }

    /// <summary>
    /// Removes each named property from every device state and drops the name and its source entry.
    /// Only ids whose source was not Synthetic are queued to delete their value and definition
    /// rows. An unknown name fails in GetByFirst.
    /// </summary>
    public void DeleteProperties(List<string> propertyNames)
    {
        lock (cachedDeviceStates)
        {
            foreach (var propName in propertyNames)
            {
                var propId = propNameToIdMap.GetByFirst(propName);
                foreach (var (_, value) in cachedDeviceStates)
                {
                    value.RemoveProp(propId);
                }
                propNameToIdMap.RemoveByFirst(propName);
                if (propIdToSource.RemoveByKey(propId, out var source) && source != DeviceStatePropertySourceType.Synthetic)
                {
                    dirtyDevicePropertiesDeleted.AddItem(propId);
                }
            }
        }
    }

    /// <summary>
    /// GetByFirst runs inside the per-device check, so an unknown name throws as soon as any device
    /// state is visited.
    /// </summary>
    public List<int> GetDeviceIdsUsingProperties(List<string> propertyNames)
    {
        var deviceIds = new List<int>();
        lock (cachedDeviceStates)
        {
            foreach (var kvp in cachedDeviceStates)
            {
                if (propertyNames.Any(propertyName => kvp.Value.properties.ContainsKey(propNameToIdMap.GetByFirst(propertyName))))
                {
                    deviceIds.Add(kvp.Key);
                }
            }
        }
        return deviceIds;
    }

    public HashSet<int> GetDeviceIdsHavingAnyProperty()
    {
        lock (cachedDeviceStates)
        {
            // Copied under the lock so callers get a snapshot that later state additions or
            // removals do not change.
            return cachedDeviceStates.Keys.ToHashSet();
        }
    }

    /// <summary>
    /// Each entry reads name=id, for example "cpu=5".
    /// </summary>
    public List<string> GetPropIdMappingForDebug()
    {
        var idsAndNames = new List<string>();
        foreach (var (first, second) in propNameToIdMap.Enumerate())
        {
            var idAndName = $"{first}={second}";
            idsAndNames.Add(idAndName);
        }
        return idsAndNames;

    }

    /// <summary>
    /// Pulls out and prepares all required state properties for the history table.
    /// Properties must be "dirty" (having been updated since the last time SaveHistoryAsync was run) to be
    /// included.
    /// </summary>
    /// <param name="deviceId">ID of the device to extract history information for.</param>
    /// <param name="propIdsIWant">
    /// Lists out all the propIds we want from the device state. If not null, this function
    /// only returns the proprties specified in this list. If this list is null, this function returns all properties. 
    /// </param>
    /// <param name="snapShot"> When a device subscribes a discovers diff, it calls a special flavour of SaveHistoryAsync
    /// that returns a device snapshot instead of dirty properties. </param>
    /// <returns>
    /// properties are always distinctive, the length of properties is unbounded.
    /// Empty if no properties need to be saved to device history.
    /// </returns>
    public Dictionary<string, string> GetDeviceStateForHistory(int deviceId, IReadOnlyList<string>? propIdsIWant, bool snapShot)
    {
        // Works in three modes. With no list and a snapshot, it returns every known property. With
        // no list and no snapshot, it returns only properties changed since the last history read.
        // With a list, it returns those names, either always or only when changed. Every returned
        // property loses its history flag, so the next non-snapshot call does not return it again.
        // A device without state gives an empty dictionary.
        var properties = new Dictionary<string, string>();
        CachedDeviceState? cachedDeviceState;
        lock (cachedDeviceStates)
        {
            if (!cachedDeviceStates.TryGetValue(deviceId, out cachedDeviceState))
            {
                return properties;
            }
        }
        lock (cachedDeviceState)
        {
            if (propIdsIWant == null)
            {
                if (snapShot)
                {
                    foreach (var (propId, value) in cachedDeviceState.properties)
                    {
                        // Ids whose name has already been removed from the map are skipped and
                        // keep their history flag.
                        if (propNameToIdMap.TryGetBySecond(propId, out var propName))
                        {
                            properties[propName] = value;
                            cachedDeviceState.dirtyPropIdsHist.Remove(propId); // remove from dirty list
                        }
                    }
                }
                else
                {
                    // Handled ids are collected and removed after the loop because the set cannot
                    // be changed while it is enumerated.
                    var handledPropIds = new List<int>();
                    foreach (var propId in cachedDeviceState.dirtyPropIdsHist)
                    {
                        if (propNameToIdMap.TryGetBySecond(propId, out var propName))
                        {
                            properties[propName] = cachedDeviceState.properties[propId]!; // if it s dirty, it s non-null
                            handledPropIds.Add(propId);
                        }
                    }
                    cachedDeviceState.dirtyPropIdsHist.ExceptWith(handledPropIds);
                }
            }
            else
            {
                foreach (var propName in propIdsIWant)
                {
                    if (propNameToIdMap.TryGetByFirst(propName, out var propId))
                    {
                        // Names that are unknown or have no stored value are left out of the
                        // result.
                        if (snapShot || cachedDeviceState.dirtyPropIdsHist.Contains(propId))
                        {
                            if (cachedDeviceState.properties.TryGetValue(propId, out var value))
                            {
                                properties[propName] = value!; // if it s dirty, it s non-null
                                cachedDeviceState.dirtyPropIdsHist.Remove(propId); // remove from dirty list
                            }
                        }
                    }
                }
            }
        }
        return properties;
    }
    #endregion




    #region private helpers
    /// <summary>
    /// Throws a plain Exception for an id with no source entry, for example one removed by
    /// DeleteProperties.
    /// </summary>
    private DeviceStatePropertySourceType GetPropertySourceType(int propId)
    {
        if (propIdToSource.TryGetValue(propId, out var type))
        {
            return type;
        }
        throw new Exception($"Could not find property source type by its id: {propId}");
    }

    // WARNING: MUST be kept in sync with 2.5 -> ManagementServer.Common.DataStructures.DeviceProperty.SourceType
    private static DeviceStatePropertySourceType ExtractPropertySourceTypeByName(string propertyName)
    {
        // Case-sensitive prefix test. Any name starting with synthetic# is Synthetic and every
        // other name is Device.
        if (propertyName.StartsWith("synthetic#"))
        {
            return DeviceStatePropertySourceType.Synthetic;
        }
        return DeviceStatePropertySourceType.Device;
    }

    /// <summary>
    /// Returns null for a DBNull column and otherwise converts the value to int.
    /// </summary>
    internal static int? ConvertNullableIntFromDatabase(SqlDataReader reader, string fieldName)
    {
        if (reader[fieldName] == DBNull.Value)
        {
            return null;
        }
        return Convert.ToInt32(reader[fieldName]);
    }

    /// <summary>
    /// Returns null for a DBNull column; any other value is turned into its string form and parsed.
    /// </summary>
    internal static DateTimeOffset? ConvertNullableDateTimeOffsetFromDatabase(SqlDataReader reader, string fieldName)
    {
        if (reader[fieldName] == DBNull.Value)
        {
            return null;
        }
        return DateTimeOffset.Parse(reader[fieldName].ToString()!);
    }
    #endregion

}
