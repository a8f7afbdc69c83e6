/*
 * Keeps an in-memory cache of per-device state property values, loads it from the
 * DeviceStateProperties, DeviceTypes and DeviceStateValues tables, and writes changes back later
 * in batches. Property names are mapped to integer ids, and each id is tagged by name as Device,
 * Synthetic or Dynamic. Dynamic values are not stored; they are resolved through an interceptor
 * each time they are read. Writes record property ids and device ids in double-buffered dirty
 * sets. SyncUpToDBAsync flushes those sets into inserts, updates and deletes, so InitAsync must
 * complete before any read, write or sync.
 */
using System.Data;
using System.Reflection;

using global::System.Runtime.CompilerServices;

using Microsoft.Data.SqlClient;

using Dratavo.IoT.Common;
using Dratavo.IoT.Common.DataStructures;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.ResourceManagement;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Models.State;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Cache
{
    public class CacheManagerDeviceState(ITelemetryService telemetryService, IResourceTracker resourceTracker) : ICacheManagerDeviceState
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Highest property id seen so far; AddNewStateProperty pre-increments it, so new ids
        /// always start above every id loaded from the database.
        /// </summary>
        int maxPropId;
        /// <summary>
        /// Two-way map between property names and ids, used in both directions: name to id on
        /// writes, id to name when building results.
        /// </summary>
        BiDictionary<string, int> propNameToIdMap = new();
        /// <summary>
        /// Source type of each property id; GetKeys(Dynamic) lists every dynamic id, and
        /// GetPropertySourceType throws for an id that is missing here.
        /// </summary>
        readonly BiGroupDictionary<int, DeviceStatePropertySourceType> propIdToSource = new();
        /// <summary>
        /// Device id to its cached state; this dictionary's own lock guards lookups, inserts and
        /// removals, while each CachedDeviceState is locked on its own for its property reads.
        /// </summary>
        Dictionary<int, CachedDeviceState> cachedDeviceStates = [];
        /// <summary>
        /// Devices whose Device-sourced values changed since the last flush; SyncUpToDBAsync turns
        /// them into inserted or updated DeviceStateValues rows.
        /// </summary>
        readonly DoubleBufferedCacheHash<int> dirtyDeviceStatesNewOrModified = new(nameof(dirtyDeviceStatesNewOrModified), telemetryService, resourceTracker, 1000);
        readonly DoubleBufferedCacheHash<int> dirtyDeviceStatesDeleted = new(nameof(dirtyDeviceStatesDeleted), telemetryService, resourceTracker, 1000);
        /// <summary>
        /// Ids of deleted non-dynamic properties, still waiting to be deleted from both tables.
        /// </summary>
        readonly DoubleBufferedCacheHash<int> dirtyDevicePropertiesDeleted = new(nameof(dirtyDevicePropertiesDeleted), telemetryService, resourceTracker, 1000);
        /// <summary>
        /// Name and id pairs created by AddNewStateProperty that still need to be inserted into
        /// DeviceStateProperties.
        /// </summary>
        readonly DoubleBufferedCacheList<(string, int)> dirtyDevicePropertiesNew = new(nameof(dirtyDevicePropertiesNew), telemetryService, resourceTracker, 1000);
        /// <summary>
        /// Ids of users who caused Device-sourced changes; FlushUsersAsync drains it and does no
        /// database work.
        /// </summary>
        readonly DoubleBufferedCacheHash<int> usersModifiedDevices = new(nameof(usersModifiedDevices), telemetryService, resourceTracker, 1000);
        /// <summary>
        /// Reused buffer with the column layout Id, propertyId, deviceId, value, built once in
        /// InitAsync and cleared before each pass of the new-or-modified sync.
        /// </summary>
        DataTable? localTempTableNewStateValues;

        string? dbConnectionString;
        IDynamicPropertyValueInterceptor? dynamicPropertyValueInterceptor;
        ICacheSyncScheduler? cacheSyncScheduler;

        /// <summary>
        /// Must run before any other member: it stores the connection string, interceptor and
        /// scheduler that the sync methods use, and builds localTempTableNewStateValues.
        /// </summary>
        public async Task InitAsync(string dbConnectionString, IDynamicPropertyValueInterceptor dynamicPropertyValueInterceptor, ICacheSyncScheduler cacheSyncScheduler)
        {
            this.cacheSyncScheduler = cacheSyncScheduler;
            this.dbConnectionString = dbConnectionString;
            this.dynamicPropertyValueInterceptor = dynamicPropertyValueInterceptor;

            // load states
            {
                string sql = "select * from DeviceStateProperties";
                DataTable result = await SQLHelper.ExecQueryDataTableAsync(this.dbConnectionString, sql);
                foreach (DataRow row in result.Rows)
                {
                    string propertyName = row["Name"].ToString()!;
                    int idProperty = Convert.ToInt32(row["Id"]);
                    // TryAdd keeps the first row for a name or id, so a duplicate row in the table
                    // neither throws nor replaces an existing mapping.
                    propNameToIdMap.TryAdd(propertyName, idProperty);
                    propIdToSource.TryAdd(idProperty, ExtractPropertySourceTypeByName(propertyName));
                    // Example: loaded ids 1, 2 and 7 leave maxPropId at 7, so the next new
                    // property gets id 8.
                    maxPropId = Math.Max(maxPropId, idProperty);
                }
            }

            // make sure all known properties exist, regardless of whether with dynamic sources or otherwise.
            // and store them in DeviceStateProperties
            {
                string sqlDeviceTypes = "select DeviceProfile, StoredPropertyJsonProfile from DeviceTypes";
                DataTable resultDeviceTypes = await SQLHelper.ExecQueryDataTableAsync(this.dbConnectionString, sqlDeviceTypes);
                foreach (DataRow rowDevicePorfile in resultDeviceTypes.Rows)
                {
                    // Every property named in either profile column gets an id, so later writes
                    // and reads by name find a mapping without creating one on the fly.
                    ProfileRepresentation? result = ProfileRepresentation.Deserialize(rowDevicePorfile["DeviceProfile"].ToString()!);
                    foreach (KeyValuePair<string, ProfileProperty> kvp in result.Properties)
                    {
                        string propertyName = kvp.Key;
                        if (!propNameToIdMap.ContainsByFirst(propertyName))
                        {
                            AddNewStateProperty(propertyName);
                        }
                    }

                    // --- Second source, stored profile -------------------------------------------------
                    var storedProfile = ProfileRepresentation.Deserialize(rowDevicePorfile["StoredPropertyJsonProfile"].ToString()!);
                    // Only the stored profile result is checked for null; the DeviceProfile result
                    // is used directly.
                    if (storedProfile != null)
                    {
                        foreach (KeyValuePair<string, ProfileProperty> kvp in storedProfile.Properties)
                        {
                            string propertyName = kvp.Key;
                            if (!propNameToIdMap.ContainsByFirst(propertyName))
                            {
                                AddNewStateProperty(propertyName);
                            }
                        }
                    }
                }
            }
            // dirtyDevicePropertiesNew = properties that from profile
            if (dirtyDevicePropertiesNew.BufferHasItems())
            {
                // Writes the property rows just created from profiles, so DeviceStateProperties
                // holds every known name before any device value is loaded or written.
                _ = await SyncUpToDBAsync();
            }

            // load device states
            string sqlDeviceStates = "SELECT * from DeviceStateValues";
            using (var sqlConnection = new SqlConnection(this.dbConnectionString))
            {
                await sqlConnection.OpenAsync();
                SqlDataReader reader = await new SqlCommand(sqlDeviceStates, sqlConnection).ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    int idProperty = Convert.ToInt32(reader["PropertyId"]);
                    int deviceId = Convert.ToInt32(reader["DeviceId"]);
                    string value = reader["Value"].ToString()!;
                    // A device gets a cache entry only when it has at least one stored value row.
                    if (!cachedDeviceStates.ContainsKey(deviceId))
                    {
                        cachedDeviceStates[deviceId] = new(deviceId);
                    }
                    // SetProp records loaded values in the device's dirty sets, which is why those
                    // sets are cleared below.
                    _ = cachedDeviceStates[deviceId].SetProp(idProperty, value);
                }
                await sqlConnection.CloseAsync();
            }

            // do not sync it to db, because it is just read, nothing changed.
            foreach (KeyValuePair<int, CachedDeviceState> kvp in cachedDeviceStates)
            {
                kvp.Value.dirtyPropIdsModified.Clear();
                kvp.Value.dirtyPropIdsNew.Clear();
            }

            // prepare data table for sync up to db later
            {
                // The column order has to match what the new-or-modified sync writes: SqlBulkCopy
                // without mappings maps columns by position to DeviceStateValues, and the same
                // table is passed as the dbo.DeviceStateValuesType table-valued parameter.
                localTempTableNewStateValues = new();

                DataColumn column;
                column = new();
                column.DataType = Type.GetType("System.Int32");
                // The Id column is never filled by the sync and stays null in every row.
                column.ColumnName = "Id";
                localTempTableNewStateValues.Columns.Add(column);

                column = new();
                column.DataType = Type.GetType("System.Int32");
                column.ColumnName = "propertyId";
                localTempTableNewStateValues.Columns.Add(column);

                column = new();
                column.DataType = Type.GetType("System.Int32");
                column.ColumnName = "deviceId";
                localTempTableNewStateValues.Columns.Add(column);

                column = new();
                column.DataType = Type.GetType("System.String");
                column.ColumnName = "value";
                localTempTableNewStateValues.Columns.Add(column);
            }
        }

        /// <summary>
        /// Returns false for an unknown name, and also for a known non-dynamic property that the
        /// device has no cache entry or no value for. A known dynamic property always returns true,
        /// even for a device with no cached state, with an empty string when no interceptor is set.
        /// </summary>
        public bool TryGetDeviceProp(int deviceId, string propName, out string value)
        {
            value = "";
            if (!propNameToIdMap.TryGetByFirst(propName, out int idProp))
            {
                return false;
            }

            if (propIdToSource.TryGetValue(idProp, out DeviceStatePropertySourceType sourceType) && sourceType == DeviceStatePropertySourceType.Dynamic)
            {
                value = dynamicPropertyValueInterceptor?.ResolveDynamicProperty(deviceId, propName) ?? string.Empty;
                return true;
            }

            CachedDeviceState? deviceState;
            // The dictionary lookup is locked first. The per-device properties read afterwards
            // happens under the device lock.
            lock (cachedDeviceStates)
            {
                if (!cachedDeviceStates.TryGetValue(deviceId, out deviceState))
                {
                    return false;
                }
            }

            // The dictionary lock is released before the device lock is taken, so this read never
            // holds both locks at once.
            lock (deviceState)
            {
                if (deviceState.properties.TryGetValue(idProp, out string? other))
                {
                    value = other;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null only when the device has no cache entry. With no filter, only
        /// Device-sourced values are copied; with a filter, values of any source type are copied
        /// when their name passes it. Every dynamic property is then resolved and added whether or
        /// not it passes the filter. Example: a device holding a Device value "temp" and a
        /// Synthetic value "synthetic#avg", read with no filter, yields "temp" plus all dynamic
        /// names.
        /// </summary>
        public StateLite? GetDeviceStateCopy(int deviceId, Predicate<string>? propertyFilter)
        {
            CachedDeviceState? deviceState;
            lock (cachedDeviceStates)
            {
                if (!cachedDeviceStates.TryGetValue(deviceId, out deviceState))
                {
                    return null;
                }
            }

            // copy it as response.
            var state = new StateLite();

            lock (deviceState)
            {
                foreach (KeyValuePair<int, string> kvp in deviceState.properties)
                {
                    if (propertyFilter != null || GetPropertySourceType(kvp.Key) == DeviceStatePropertySourceType.Device)
                    {
                        // GetBySecond is called for each stored id, so every id held in a device
                        // must still have a name in the map.
                        string propertyName = propNameToIdMap.GetBySecond(kvp.Key);
                        if (propertyFilter == null || propertyFilter(propertyName))
                        {
                            state.Properties[propertyName] = kvp.Value;
                        }
                    }
                }
            }

            // dynamic properties only can be resolved when required
            foreach (int idProperty in propIdToSource.GetKeys(DeviceStatePropertySourceType.Dynamic))
            {
                string propertyName = propNameToIdMap.GetBySecond(idProperty);
                state.Properties[propertyName] = dynamicPropertyValueInterceptor?.ResolveDynamicProperty(deviceId, propertyName) ?? string.Empty;
            }
            return state;
        }

        /// <summary>
        /// Each requested id gets an entry, and a device with no cached state maps to the null
        /// returned by GetDeviceStateCopy.
        /// </summary>
        public Dictionary<int, StateLite> GetDeviceStatesCopy(List<int> deviceIds, Predicate<string>? propertyFilter)
        {
            var result = new Dictionary<int, StateLite>();

            if (deviceIds.Count == 0)
            {
                return result;
            }

            foreach (int deviceId in deviceIds)
            {
                result[deviceId] = GetDeviceStateCopy(deviceId, propertyFilter);
            }

            return result;
        }

        /// <summary>
        /// Returns names and values for history and marks the returned ids as no longer
        /// history-dirty. A null list with snapShot copies every named value; a null list without
        /// snapShot copies only history-dirty ids; a list copies the wanted names that are known,
        /// held by the device, and either history-dirty or requested with snapShot. An unknown
        /// device gives an empty dictionary.
        /// </summary>
        public Dictionary<string, string> GetDeviceStateForHistory(int deviceId, IReadOnlyList<string> propIdsIWant, bool snapShot)
        {
            string propertyName;
            string propertyNameInList;
            var properties = new Dictionary<string, string>();
            // Reads the dictionary under the cachedDeviceStates lock, like the other readers.
            CachedDeviceState? deviceState;
            lock (cachedDeviceStates)
            {
                if ((!cachedDeviceStates.TryGetValue(deviceId, out deviceState)))
                {
                    return properties;
                }
            }

            lock (deviceState)
            {
                // IReadOnlyList is not nullable here, but null is still handled and means "all
                // properties".
                if (propIdsIWant is null)
                {
                    if (snapShot)
                    {
                        // copy all
                        foreach (KeyValuePair<int, string> kvp in deviceState.properties)
                        {
                            if (propNameToIdMap.TryGetBySecond(kvp.Key, out propertyName!))
                            {
                                properties[propertyName] = kvp.Value;
                                _ = deviceState.dirtyPropIdsHist.Remove(kvp.Key);
                            }
                        }
                    }
                    else
                    {
                        // copy dirty ones.
                        var toRemove = new List<int>();
                        foreach (int idProperty in deviceState.dirtyPropIdsHist)
                        {
                            if (propNameToIdMap.TryGetBySecond(idProperty, out propertyNameInList!))
                            {
                                // The indexer assumes every history-dirty id has a stored value;
                                // it throws KeyNotFoundException otherwise.
                                properties[propertyNameInList] = deviceState.properties[idProperty];
                                toRemove.Add(idProperty); // just copied, no longer dirty
                            }
                        }
                        // Removal is deferred until after the loop because dirtyPropIdsHist cannot
                        // change while it is being enumerated.
                        deviceState.dirtyPropIdsHist.ExceptWith(toRemove);
                    }
                }
                else
                {
                    // copy wanted ones.
                    foreach (string propertyName2 in propIdsIWant)
                    {
                        if (propNameToIdMap.TryGetByFirst(propertyName2, out int idProperty))
                        {
                            // Example: with snapShot false and "temp" history-dirty while "hum" is
                            // not, a request for both returns only "temp".
                            if (snapShot || deviceState.dirtyPropIdsHist.Contains(idProperty))
                            {
                                if (deviceState.properties.TryGetValue(idProperty, out string? value))
                                {
                                    properties[propertyName2] = value;
                                    _ = deviceState.dirtyPropIdsHist.Remove(idProperty); // just copied, no longer dirty
                                }
                            }
                        }
                    }
                }
            }

            return properties;
        }

        /// <summary>
        /// Creates the device's cache entry even when properties is null or empty, and returns the
        /// names that SetProp reported as changed. Both the dictionary lock and the device lock are
        /// held while values are set, in that order.
        /// </summary>
        public HashSet<string> UpdateDeviceState(int deviceId, Dictionary<string, string>? properties, int? userId)
        {
            var modifiedProperties = new HashSet<string>();
            lock (cachedDeviceStates)
            {
                if (!cachedDeviceStates.ContainsKey(deviceId))
                {
                    cachedDeviceStates[deviceId] = new(deviceId);
                }

                if (properties != null && properties.Count > 0)
                {
                    CachedDeviceState deviceState = cachedDeviceStates[deviceId];
                    lock (deviceState)
                    {
                        foreach (KeyValuePair<string, string> kvp in properties)
                        {
                            if (!propNameToIdMap.TryGetByFirst(kvp.Key, out int idProperty))
                            {
                                // An unknown name gets a new id, which is queued for insertion
                                // into DeviceStateProperties on the next sync.
                                idProperty = AddNewStateProperty(kvp.Key);
                            }

                            if (deviceState.SetProp(idProperty, kvp.Value))
                            {
                                _ = modifiedProperties.Add(kvp.Key);
                                // A change to a Synthetic or Dynamic property is returned to the
                                // caller but never marks the device for a database write or
                                // records the user.
                                if (GetPropertySourceType(idProperty) == DeviceStatePropertySourceType.Device)
                                {
                                    _ = dirtyDeviceStatesNewOrModified.AddItem(deviceId);
                                    if (userId != null)
                                    {
                                        // The user is recorded only when at least one
                                        // Device-sourced value changed.
                                        _ = usersModifiedDevices.AddItem((int)userId);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return modifiedProperties;
        }

        /// <summary>
        /// Registers the name in both maps with a source type taken from its name and queues it for
        /// insertion. The id is unique only as long as callers do not run it concurrently, since
        /// the increment of maxPropId is not atomic.
        /// </summary>
        public int AddNewStateProperty(string propertyName)
        {
            int newId = ++maxPropId;
            _ = propNameToIdMap.Add(propertyName, newId);
            _ = propIdToSource.Add(newId, ExtractPropertySourceTypeByName(propertyName));
            _ = dirtyDevicePropertiesNew.AddItem((propertyName, newId));
            return newId;
        }

        /// <summary>
        /// Sends the same one-entry dictionary to UpdateDeviceState for each listed device, so each
        /// device is created if missing and its change tracked separately.
        /// </summary>
        public void UpdateDevicesStateProperty(string propertyName, string propertyValue, IList<int> deviceIds, int? userId)
        {
            var updateData = new Dictionary<string, string>();
            updateData[propertyName] = propertyValue;
            foreach (int deviceId in deviceIds)
            {
                _ = UpdateDeviceState(deviceId, updateData, userId);
            }
        }

        /// <summary>
        /// Removes the value from the cache only; nothing is queued here for the database.
        /// GetByFirst and the dictionary indexer are used directly, so both the name and the device
        /// must already be known.
        /// </summary>
        public void DeleteDeviceStateProperty(string propertyName, int deviceId)
        {
            int idProp = propNameToIdMap.GetByFirst(propertyName);
            lock (cachedDeviceStates)
            {
                CachedDeviceState state = cachedDeviceStates[deviceId];
                if (state.properties.ContainsKey(idProp))
                {
                    state.RemoveProp(idProp);
                }
            }
        }

        /// <summary>
        /// Removes each named property from every cached device and from both maps. The database
        /// deletion is queued only for non-dynamic properties.
        /// </summary>
        public void DeleteProperties(List<string> propertyNames)
        {
            lock (cachedDeviceStates)
            {
                foreach (string propertyName in propertyNames)
                {
                    int idProp = propNameToIdMap.GetByFirst(propertyName);

                    foreach (KeyValuePair<int, CachedDeviceState> state in cachedDeviceStates)
                    {
                        _ = state.Value.RemoveProp(idProp);
                    }
                    _ = propNameToIdMap.RemoveByFirst(propertyName);
                    // RemoveByKey gives back the source type of the removed id, and that type
                    // decides whether the row is queued for deletion.
                    if (propIdToSource.RemoveByKey(idProp, out DeviceStatePropertySourceType sourceType) && sourceType != DeviceStatePropertySourceType.Dynamic)
                    {
                        _ = dirtyDevicePropertiesDeleted.AddItem(idProp);
                    }
                }
            }
        }

        /// <summary>
        /// Dropping the ids from the pending modified set stops a later sync from writing values
        /// for devices that are being deleted. The deletion queue is filled outside the dictionary
        /// lock.
        /// </summary>
        public void DeleteDevices(params int[] deviceIds)
        {
            lock (cachedDeviceStates)
            {
                for (int i = 0; i < deviceIds.Length; i++)
                {
                    _ = cachedDeviceStates.Remove(deviceIds[i]);
                    _ = dirtyDeviceStatesNewOrModified.RemoveItem(deviceIds[i]);
                }
            }
            // Each id in the array is queued for deletion, including ids that had no cache entry.
            _ = dirtyDeviceStatesDeleted.UnionWith(deviceIds);
        }

        /// <summary>
        /// Returns the devices that hold a value for at least one of the names; each name is
        /// resolved to its id for every device checked.
        /// </summary>
        public List<int> GetDeviceIdsUsingProperties(List<string> propertyNames)
        {
            var deviceIds = new List<int>();

            lock (cachedDeviceStates)
            {
                foreach (KeyValuePair<int, CachedDeviceState> kvp in cachedDeviceStates)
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
                // Builds a new set from the keys while locked, so callers can use it after the
                // lock is released.
                return [.. cachedDeviceStates.Keys];
            }
        }

        public List<string> GetPropIdMappingForDebug()
        {
            var strings = new List<string>();
            // Each entry is formatted as name=id, for example "temp=3".
            foreach ((string, int) kvp in propNameToIdMap.Enumerate())
            {
                strings.Add($"{kvp.Item1}={kvp.Item2}");
            }

            return strings;
        }

        /// <summary>
        /// Flushes four sets in a fixed order: new properties first, so DeviceStateProperties holds
        /// the rows before any value using their ids is written; then new or modified values; then
        /// property deletions; then device deletions. Returns the device ids from the
        /// new-or-modified flush.
        /// </summary>
        public async Task<List<int>> SyncUpToDBAsync()
        {
            var ids = new List<int>();

            _ = await dirtyDevicePropertiesNew.FlushAsync(SyncUpToDBDirtyDevicePropertiesAsync, Log, cacheSyncScheduler);

            List<int> modifiedDevices = await dirtyDeviceStatesNewOrModified.FlushAsync(SyncUpToDBDirtyDeviceStatesNewOrModifiedAsync, Log, cacheSyncScheduler);
            ids.AddRange(modifiedDevices);

            _ = await dirtyDevicePropertiesDeleted.FlushAsync(SyncUpToDBDirtyDevicePropertiesDeletedAsync, Log, cacheSyncScheduler);
            _ = await dirtyDeviceStatesDeleted.FlushAsync(SyncUpToDBDirtyDeviceStatesDeletedAsync, Log, cacheSyncScheduler);

            return ids;
        }

        public async Task<List<int>> FlushUsersAsync()
            => await usersModifiedDevices.FlushAsync(static async _ => { }, Log);

        /// <summary>
        /// Throws a plain Exception for an id that has no source type in propIdToSource.
        /// </summary>
        DeviceStatePropertySourceType GetPropertySourceType(int propId)
        {
            if (propIdToSource.TryGetValue(propId, out DeviceStatePropertySourceType type))
            {
                return type;
            }

            throw new($"Could not find property source type by its id: {propId}");
        }

        /// <summary>
        /// Bulk-inserts the pending name and id pairs into DeviceStateProperties, with column 0 the
        /// id and column 1 the name.
        /// </summary>
        async Task SyncUpToDBDirtyDevicePropertiesAsync(IEnumerable<(string, int)> properties)
        {
            DataTable table;

            // code to copy to DeviceStateProperties
            {
                table = new();

                DataColumn column;
                column = new();
                column.DataType = Type.GetType("System.Int32");
                column.ColumnName = "Id";
                table.Columns.Add(column);

                column = new();
                column.DataType = Type.GetType("System.String");
                column.ColumnName = "Name";
                table.Columns.Add(column);

                foreach ((string, int) kvp in properties)
                {
                    DataRow row;

                    row = table.NewRow();
                    row[0] = kvp.Item2;
                    row[1] = kvp.Item1;
                    table.Rows.Add(row);
                }

                table.AcceptChanges();

                using var bulkCopy = new SqlBulkCopy(dbConnectionString);
                bulkCopy.DestinationTableName = "DeviceStateProperties";
                await bulkCopy.WriteToServerAsync(table);
            }
        }

        /// <summary>
        /// Deletes the values first, then the property rows, in one batch of commands built from
        /// the id list.
        /// </summary>
        async Task SyncUpToDBDirtyDevicePropertiesDeletedAsync(IEnumerable<int> propIds)
        {
            string idsJoined = string.Join(",", propIds);
            string command = $"delete DeviceStateValues where PropertyId in ({idsJoined}); delete DeviceStateProperties where Id in ({idsJoined}); ";

            Log.Info(command);
            await SQLHelper.ExecQueryAsync(dbConnectionString!, command, null);
        }

        /// <summary>
        /// Deletes all stored values for the given devices in one command built from the id list.
        /// </summary>
        async Task SyncUpToDBDirtyDeviceStatesDeletedAsync(IEnumerable<int> deviceIds)
        {
            string idsJoined = string.Join(",", deviceIds);
            string command = "DELETE DeviceStateValues Where DeviceID in (" + idsJoined + "); ";
            Log.Info(command);
            await SQLHelper.ExecQueryAsync(dbConnectionString!, command, null);
        }

        /// <summary>
        /// Runs two passes over the same device ids with the shared table. Values whose ids are in
        /// dirtyPropIdsNew are bulk-inserted as new rows. Values whose ids are in
        /// dirtyPropIdsModified are applied as an UPDATE joined on device and property. Each dirty
        /// set is locked on itself rather than on the device, and cleared after its rows are built.
        /// </summary>
        async Task SyncUpToDBDirtyDeviceStatesNewOrModifiedAsync(IEnumerable<int> deviceIds)
        {
            localTempTableNewStateValues!.Clear();

            foreach (int deviceId in deviceIds)
            {
                // copy it as response.

                CachedDeviceState? state;
                lock (cachedDeviceStates)
                {
                    // A device deleted while this batch was flushed has no state left.
                    if (!cachedDeviceStates.TryGetValue(deviceId, out state))
                    {
                        continue;
                    }
                }

                lock (state.dirtyPropIdsNew)
                {
                    foreach (int idProperty in state.dirtyPropIdsNew)
                    {
                        // A null value is left out of the insert with a warning but is still
                        // cleared from the dirty set, so it is not retried.
                        if (state.properties[idProperty] != null)
                        {
                            DataRow row;
                            row = localTempTableNewStateValues.NewRow();
                            // Column 0 (Id) is left unset; only propertyId, deviceId and value are
                            // filled.
                            row[1] = idProperty;
                            row[2] = deviceId;
                            row[3] = state.properties[idProperty];
                            localTempTableNewStateValues.Rows.Add(row);
                        }
                        else
                        {
                            Log.Warn($"not saving new property {idProperty} of device {deviceId} because it is null");
                        }
                    }
                    state.dirtyPropIdsNew.Clear();
                }
            }

            if (localTempTableNewStateValues.Rows.Count > 0)
            {
                Log.Info($"{localTempTableNewStateValues.Rows.Count} new device states");

                localTempTableNewStateValues.AcceptChanges();

                using var bulkCopy = new SqlBulkCopy(dbConnectionString);
                bulkCopy.DestinationTableName = "DeviceStateValues";
                await bulkCopy.WriteToServerAsync(localTempTableNewStateValues);
            }

            // modified ones
            localTempTableNewStateValues!.Clear();

            foreach (int deviceId in deviceIds)
            {
                CachedDeviceState? state;
                lock (cachedDeviceStates)
                {
                    if (!cachedDeviceStates.TryGetValue(deviceId, out state))
                    {
                        continue;
                    }
                }

                lock (state.dirtyPropIdsModified)
                {
                    foreach (int idProperty in state.dirtyPropIdsModified)
                    {
                        string s = state.properties[idProperty];
                        // A null value is written as an empty string, unlike the insert pass,
                        // which leaves it out.
                        if (s == null)
                        {
                            s = "";
                            Log.Warn($"updating property {idProperty} of device {deviceId} to '' instead of null");
                        }

                        DataRow row = localTempTableNewStateValues.NewRow();
                        row[1] = idProperty;
                        row[2] = deviceId;
                        row[3] = s;
                        localTempTableNewStateValues.Rows.Add(row);
                    }
                    state.dirtyPropIdsModified.Clear();
                }
            }

            if (localTempTableNewStateValues.Rows.Count > 0)
            {
                Log.Info($"{localTempTableNewStateValues.Rows.Count} modified device states");

                localTempTableNewStateValues.AcceptChanges();

                // Only rows that already exist in DeviceStateValues for the same device and
                // property are updated; a pair with no stored row is not inserted by this
                // statement.
                var sqlUpdateModifiedStates = "UPDATE DSV SET value = u.value " +
                    "FROM DeviceStateValues DSV " +
                    "JOIN @TableParam u ON u.deviceId = DSV.DeviceId and u.propertyId = DSV.PropertyId";

                using var conn = new SqlConnection(dbConnectionString);
                conn.Open();
                var command = new SqlCommand(sqlUpdateModifiedStates, conn);
                SqlParameter param = command.Parameters.AddWithValue("@TableParam", localTempTableNewStateValues);
                param.SqlDbType = SqlDbType.Structured;
                // The table-valued parameter's columns match the four columns defined in
                // InitAsync.
                param.TypeName = "dbo.DeviceStateValuesType"; // must match db's type name.
                _ = command.ExecuteNonQuery();
                conn.Close();
            }
        }

        /// <summary>
        /// Example: "synthetic#avg" is Synthetic, a name that
        /// StoredProperty.CheckIsDeviceGroupStoredPropertyId accepts is Dynamic, and any other name
        /// is Device. The prefix check runs first, so a name that passes both tests is Synthetic.
        /// </summary>
        static DeviceStatePropertySourceType ExtractPropertySourceTypeByName(string propertyName)
        {
            if (propertyName.StartsWith("synthetic#"))
            {
                return DeviceStatePropertySourceType.Synthetic;
            }
            else if (StoredProperty.CheckIsDeviceGroupStoredPropertyId(propertyName))
            {
                return DeviceStatePropertySourceType.Dynamic;
            }

            return DeviceStatePropertySourceType.Device;
        }
    }
}
