/*
 * Keeps an in-memory cache of device groups and of which devices belong to which group. InitAsync
 * loads both from the database, and later edits change the cache and queue their database effects
 * in double-buffered dirty collections. Group structure lives in the tree lookup object, which
 * must be supplied through InitGroupTree before InitAsync. Methods that change the group
 * dictionary hold a reader/writer lock and recompute the cached full paths of the subtree they
 * touch. SyncUpToDBAsync flushes the queues in a fixed order: modified groups, then deleted
 * groups, then membership operations grouped into batches of the same type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.ResourceManagement;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Cache
{
    public class CacheManagerDeviceGroup : ICacheManagerDeviceGroup
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);

        #region binding data columns
        //for bulk updating sql to DB
        private DataTable dtDeviceGroupsBulk;
        /// <summary>
        /// UPDATE text paired with dtDeviceGroupsBulk; built in PrepareDtDeviceGroupsBulk and sent
        /// with that table as the table-valued parameter.
        /// </summary>
        private string dtDeviceGroupsBulkSql;

        /// <summary>
        /// Reused for every add-to-group flush and cleared at its start; its columns are in the
        /// destination table's order because the bulk copy maps by position.
        /// </summary>
        private DataTable dtDeviceInDeviceGroupsBulk;
        #endregion

        /// <summary>
        /// Set in InitAsync and passed to every FlushAsync call in SyncUpToDBAsync.
        /// </summary>
        private ICacheSyncScheduler cacheSyncScheduler;

        private string dbConnectionString;
        /// <summary>
        /// Must run before InitAsync, which calls SetGroups on this lookup; if it has not run, the
        /// lookup is still null at that point and the call throws.
        /// </summary>
        public void InitGroupTree(TypeGroupTreeLookup typeGroupTreeLookup) => this.typeGroupTreeLookup = typeGroupTreeLookup;

        /// <summary>
        /// Written before every path segment, including the first, so a root "Site" gets "/Site"
        /// and its child "Hall" gets "/Site/Hall".
        /// </summary>
        public char GroupSeparator => '/';

        /// <summary>
        /// Keyed by group id. The lookup methods read it without the lock, while changes to names,
        /// parents and membership of the dictionary are made under CachedDeviceGroupsLock.
        /// </summary>
        private ConcurrentDictionary<int, CachedDeviceGroup> CachedDeviceGroups { get; } = new();

        /// <summary>
        /// NoRecursion: a method holding this lock must not call another public method here that
        /// takes it again. The write-locked methods call only ComputeFullGroupPathForSubtree, which
        /// takes no lock.
        /// </summary>
        private ReaderWriterLockSlim CachedDeviceGroupsLock { get; } = new(LockRecursionPolicy.NoRecursion);

        private CachedDeviceInDeviceGroup CachedGroupOfDevices { get; } = new();

        /// <summary>
        /// Ids of groups whose name or parent must be rewritten by the next sync; DeleteGroup adds
        /// several at once through UnionWith.
        /// </summary>
        private DoubleBufferedCacheHash<int> DirtyGroupsModified { get; }
        private DoubleBufferedCacheList<int> DirtyGroupsDeleted { get; }
        /// <summary>
        /// Kept in arrival order, because the flush batches runs of consecutive operations of the
        /// same type and relies on that order.
        /// </summary>
        private DoubleBufferedCacheList<DeviceInGroupOperation> DeviceInGroupOperations { get; }

        private TypeGroupTreeLookup typeGroupTreeLookup { get; set; }

        public CacheManagerDeviceGroup(ITelemetryService telemetryService, IResourceTracker resourceTracker)
        {
            // Each queue receives its own property name along with the telemetry service and
            // resource tracker.
            DirtyGroupsModified = new DoubleBufferedCacheHash<int>(nameof(DirtyGroupsModified), telemetryService, resourceTracker);
            DirtyGroupsDeleted = new DoubleBufferedCacheList<int>(nameof(DirtyGroupsDeleted), telemetryService, resourceTracker);
            DeviceInGroupOperations = new DoubleBufferedCacheList<DeviceInGroupOperation>(nameof(DeviceInGroupOperations), telemetryService, resourceTracker);
        }   

        /// <summary>
        /// Stores the scheduler and connection string first, because every later flush depends on
        /// them. It then prepares the reusable bulk tables and reads all groups and all memberships
        /// over one connection. The group tree and the full paths are built only after every row
        /// has been read.
        /// </summary>
        public async Task InitAsync(string dbConnectionString, ICacheSyncScheduler cacheSyncScheduler)
        {
            this.cacheSyncScheduler = cacheSyncScheduler;

            this.dbConnectionString = dbConnectionString;

            PrepareDtDeviceGroupsBulk();
            PrepareDtDeviceInDeviceGroupsBulk();

            // Collected while reading so that the tree is built once from the complete set; a null
            // parent marks a root.
            List<(int ChildId, int? ParentId)> childToParents = new List<(int, int?)>();

            using (var con = new Microsoft.Data.SqlClient.SqlConnection(this.dbConnectionString))
            {
                await con.OpenAsync();
                {
                    var cmd = con.CreateCommand();
                    cmd.CommandText = $"SELECT g.Id, g.GroupName, g.ParentId FROM DeviceGroups g";
                    using var reader = await cmd.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        // A DBNull ParentId becomes null, and a null GroupName becomes an empty
                        // string.
                        var cachedGroup = new CachedDeviceGroup
                        {
                            Id = Convert.ToInt32(reader["Id"]),
                            GroupName = reader["GroupName"].ToString() ?? string.Empty,
                            ParentId = reader["ParentId"] != DBNull.Value ? Convert.ToInt32(reader["ParentId"]) : null,
                        };

                        // Indexer assignment, so a repeated Id overwrites the earlier entry
                        // instead of throwing.
                        CachedDeviceGroups[cachedGroup.Id] = cachedGroup;
                        childToParents.Add((cachedGroup.Id, cachedGroup.ParentId));
                    }
                }

                {
                    var cmd = con.CreateCommand();
                    cmd.CommandText = $"SELECT * FROM DeviceInDeviceGroups";
                    using var reader = await cmd.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        var deviceId = Convert.ToInt32(reader["DeviceId"]);
                        var groupId = Convert.ToInt32(reader["DeviceGroupId"]);
                        // Only the DeviceId and DeviceGroupId columns are read; any other columns
                        // returned by SELECT * are ignored.
                        this.CachedGroupOfDevices.AddDeviceToGroup(deviceId, groupId);
                    }
                }
            }

            // The tree must exist before paths are computed, because
            // ComputeFullGroupPathForSubtree walks it.
            this.typeGroupTreeLookup.SetGroups(childToParents);

            // initialize the FullGroupPath of every nodes
            foreach (var rootId in this.typeGroupTreeLookup.GetAllGroupRoots())
            {
                // Walks breadth-first from each root, so every parent's path is set before its
                // children read it.
                ComputeFullGroupPathForSubtree(rootId);
            }

        }


        public IEnumerable<IDeviceGroup> GetGroupsByIds(IEnumerable<int> ids)
        {
            // Evaluated lazily, at enumeration time and without the lock. Ids not in the cache are
            // dropped, input order is kept, and a repeated id yields the same group again.
            return ids.Select(id => CachedDeviceGroups.TryGetValue(id, out var cachedDeviceGroup) ? cachedDeviceGroup : null)
                .Where(x => x != null);
        }

        public IDeviceGroup? GetGroupById(int id)
        {
            CachedDeviceGroups.TryGetValue(id, out var cachedDeviceGroup);
            // Returns null when the id is not cached.
            return cachedDeviceGroup;
        }

        public IEnumerable<IDeviceGroup> GetGroupsByName(string name)
        {
            // Case-sensitive substring match over all cached groups; an empty name matches every
            // group.
            return CachedDeviceGroups.Values.Where(x => x.GroupName.Contains(name, StringComparison.InvariantCulture));
        }

        /// <summary>
        /// Changes only the cache and the tree. Unlike RenameDeviceGroup, it queues nothing, so the
        /// next sync writes no row for this group. An existing object is changed in place, so
        /// callers already holding it see the new values.
        /// </summary>
        public void UpsertDeviceGroupInMemory(IDeviceGroup group)
        {
            CachedDeviceGroupsLock.EnterWriteLock();

            try
            {
                CachedDeviceGroups.AddOrUpdate(group.Id,
                    _ => new CachedDeviceGroup(group.Id, group.GroupName, group.ParentId),
                    (id, existing) =>
                    {
                        existing.Id = id;
                        existing.GroupName = group.GroupName;
                        existing.ParentId = group.ParentId;
                        return existing;
                    });

                // The tree is updated first, because the path walk below follows the new parent.
                this.typeGroupTreeLookup.UpdateGroupTree(group.Id, group.ParentId);

                ComputeFullGroupPathForSubtree(group.Id);
            }
            finally
            {
                CachedDeviceGroupsLock.ExitWriteLock();
            }
        }

        public void RenameDeviceGroup(int id, string name)
        {
            CachedDeviceGroupsLock.EnterWriteLock();

            try
            {
                // The indexer throws KeyNotFoundException for an id that is not cached; the
                // finally block still releases the lock.
                CachedDeviceGroups[id].GroupName = name;

                DirtyGroupsModified.AddItem(id);

                // Every descendant's path contains this name, so the whole subtree is recomputed.
                ComputeFullGroupPathForSubtree(id);
            }
            finally
            {
                CachedDeviceGroupsLock.ExitWriteLock();
            }
        }

        public bool IsGroupNameUnique(string name, int? parentId)
        {
            CachedDeviceGroupsLock.EnterReadLock();

            try
            {
                // Siblings are the parent's direct children, or all roots when parentId is null.
                var siblingIds = parentId is { } pid
                   ? this.typeGroupTreeLookup.GetGroupDirectChilren(pid)
                   : this.typeGroupTreeLookup.GetAllGroupRoots();

                // Compares trimmed names case-insensitively, so an existing " Floor 1 " makes
                // "floor 1" not unique. With no siblings, All returns true.
                return siblingIds
                  .Select(x => this.CachedDeviceGroups.TryGetValue(x, out var g) ? g : null)
                  .All(x => !string.Equals(x?.GroupName?.Trim(), name?.Trim(), StringComparison.InvariantCultureIgnoreCase));
            }
            finally
            {
                CachedDeviceGroupsLock.ExitReadLock();
            }
        }

        public HashSet<int> GetAllGroupIdsForDevice(int deviceId)
        {
            return CachedGroupOfDevices.GetGroupsByDevice(deviceId);
        }

        public List<int> GetDeviceIdsByGroupId(int groupId)
        {
            return CachedGroupOfDevices.GetDevicesByGroup(groupId);
        }

        /// <summary>
        /// Returns a union of devices from groupId's group tree (or just the devices in groupId if filterGroupIdsFn is specified)
        /// </summary>
        public HashSet<int> GetDeviceIdsInGroupTree(int groupId, Func<HashSet<int>, HashSet<int>>? filterGroupIdsFn = null)
        {
            // The filter receives the group plus all of its descendants and may narrow that set
            // before devices are gathered.
            var groupIds = this.GetAllSubGroupsIncludeSelf([groupId]);
            if (filterGroupIdsFn is not null)
            {
                groupIds = filterGroupIdsFn(groupIds);
            }

            // A HashSet, so a device in several of the groups appears once.
            var result = new HashSet<int>();
            foreach (var gid in groupIds)
            {
                result.UnionWith(this.CachedGroupOfDevices.GetDevicesByGroup(gid));
            }
            return result;
        }

        /// <summary>
        /// Removes one group and lifts its direct children and its devices to the removed group's
        /// parent, or makes them roots and drops the devices when it had none. Each change is
        /// queued for the next sync. The subtree paths are recomputed at the end.
        /// </summary>
        public void DeleteGroup(int groupId)
        {
            CachedDeviceGroupsLock.EnterWriteLock();

            try
            {
                // Does group exist?
                if (!CachedDeviceGroups.TryRemove(groupId, out var deletedGroup))
                {
                    // Unknown id: nothing is removed or queued.
                    return;
                }

                // Remove group from group trees
                var deletedGroupAndChildrenIds = this.typeGroupTreeLookup.RemoveGroupAndPromoteChildren(groupId);

                // Fix parentId of children
                foreach (var childId in deletedGroupAndChildrenIds)
                {
                    // Each id returned by the tree lookup gets the removed group's parent in the
                    // cache; the indexer throws if that id is not cached.
                    CachedDeviceGroups[childId].ParentId = deletedGroup.ParentId;
                }

                // Queue parent updates
                DirtyGroupsModified.UnionWith(deletedGroupAndChildrenIds);

                // Remove all devices from the group and mark on the operations queue
                if (CachedGroupOfDevices.TryDeleteGroup(groupId, deletedGroup.ParentId, out var deviceIdsToRemoveFromDeletedGroup) &&
                    deviceIdsToRemoveFromDeletedGroup.Count > 0)
                {
                    // The Remove operation is queued before the Add, so the sync removes the old
                    // memberships before inserting the ones for the parent.
                    DeviceInGroupOperations.AddItem(DeviceInGroupOperation.Remove(deviceIdsToRemoveFromDeletedGroup, groupId));

                    if (deletedGroup.ParentId.HasValue)
                    {
                        DeviceInGroupOperations.AddItem(DeviceInGroupOperation.Add(deviceIdsToRemoveFromDeletedGroup, deletedGroup.ParentId.Value));
                    }
                }

                // Queue group delete
                DirtyGroupsDeleted.AddItem(groupId);

                // recompute the FullGroupPath of the subtree
                foreach (var parentId in deletedGroupAndChildrenIds)
                {
                    // A lifted child's path loses the removed segment: with "/A/B/C", removing B
                    // gives C the path "/A/C".
                    ComputeFullGroupPathForSubtree(parentId);
                }
            }
            finally
            {
                CachedDeviceGroupsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes the group and all its descendants from the tree, the cache and the membership
        /// index. Devices are not moved to any parent, because null is passed to TryDeleteGroup, so
        /// only Remove operations are queued.
        /// </summary>
        public void DeleteGroupTree(int groupId)
        {
            CachedDeviceGroupsLock.EnterWriteLock();

            try
            {
                //#Deleting tree
                var deletedGroupAndDescendantIdsTree = this.typeGroupTreeLookup.RemoveGroupTree(groupId);

                // Delete each group
                foreach (var id in deletedGroupAndDescendantIdsTree.OrderDescending())
                {
                    // Ids missing from the cache are skipped silently but are still queued for the
                    // database delete.
                    CachedDeviceGroups.TryRemove(id, out var deletedGroup);
                    DirtyGroupsDeleted.AddItem(id);
                }

                // Remove all devices from the groups
                foreach (var id in deletedGroupAndDescendantIdsTree)
                {
                    if (CachedGroupOfDevices.TryDeleteGroup(id, null, out var deviceIdsToRemoveFromGroup) &&
                        deviceIdsToRemoveFromGroup.Count > 0)
                    {
                        DeviceInGroupOperations.AddItem(DeviceInGroupOperation.Remove(deviceIdsToRemoveFromGroup, id));
                    }
                }
            }
            finally
            {
                CachedDeviceGroupsLock.ExitWriteLock();
            }
        }

        public void DeleteDevices(int[] deviceIds)
        {
            // Changes only the membership index; no operation is queued for the database.
            CachedGroupOfDevices.DeleteDevices(deviceIds);
        }

        public void AddDevicesToGroup(IList<int> deviceIds, int groupId)
        {
            // An empty list returns before touching the cache, so no empty operation is ever
            // queued.
            if (deviceIds.Count == 0)
            {
                return;
            }

            // The cache is updated at once, and the database catches up at the next sync through
            // the queued operation.
            CachedGroupOfDevices.AddDevicesToGroup(deviceIds, groupId);

            DeviceInGroupOperations.AddItem(DeviceInGroupOperation.Add(deviceIds, groupId));
        }

        public void RemoveDevicesFromGroup(IList<int> deviceIds, int groupId)
        {
            if (deviceIds.Count == 0)
            {
                return;
            }

            CachedGroupOfDevices.RemoveDevicesFromGroup(deviceIds, groupId);

            DeviceInGroupOperations.AddItem(DeviceInGroupOperation.Remove(deviceIds, groupId));
        }

        public void RemoveDevicesFromEveryGroup(IList<int> deviceIds)
        {
            if (deviceIds.Count == 0)
            {
                return;
            }

            CachedGroupOfDevices.RemoveDevicesFromEveryGroup(deviceIds);

            // This operation carries no group id; the sync turns it into one DELETE by DeviceId
            // alone.
            DeviceInGroupOperations.AddItem(DeviceInGroupOperation.RemoveEverywhere(deviceIds));
        }


        /// <summary>
        /// The remaining tree queries delegate to the tree lookup and do not take
        /// CachedDeviceGroupsLock.
        /// </summary>
        public bool TryGetRootIdOfGroup(int groupId, out int rootId) => typeGroupTreeLookup.TryGetRootIdOfGroup(groupId, out rootId);

        public HashSet<int> GetAllSubGroupsIncludeSelf(IEnumerable<int> groupIds) => this.typeGroupTreeLookup.GetAllSubGroupsIncludeSelf(groupIds);

        public HashSet<int> GetAllSubGroups(IEnumerable<int> groupIds) => this.typeGroupTreeLookup.GetAllSubGroups(groupIds);

        public List<int> GetAllParentGroupsIncludeSelf(int groupId) => this.typeGroupTreeLookup.GetAllParentGroupsIncludeSelf(groupId);


        public Dictionary<int, string> GetFullGroupPaths(IEnumerable<int> groupIds)
        {
            CachedDeviceGroupsLock.EnterReadLock();

            try
            {
                // Distinct is needed because ToDictionary throws on a duplicate key. Ids not in
                // the cache map to an empty string.
                return groupIds.Distinct().ToDictionary(id => id, id => CachedDeviceGroups.TryGetValue(id, out var cachedGroup) ? cachedGroup.FullGroupPath : string.Empty);
            }
            finally
            {
                CachedDeviceGroupsLock.ExitReadLock();
            }
        }


        // We compute the FullGroupPath only when a group is modified in cache.
        private void ComputeFullGroupPathForSubtree(int startingNode)
        {
            var computeFullGroupPathElapsed = Stopwatch.StartNew();
            var computeCount = 0;
            foreach (var (groupId, parentId) in typeGroupTreeLookup.WalkGroupTreeBfs(startingNode))
            {
                if (CachedDeviceGroups.TryGetValue(groupId, out var cached))
                {
                    var parentPath = parentId != null && CachedDeviceGroups.TryGetValue(parentId.Value, out var parent)
                        ? parent.FullGroupPath
                        : string.Empty;

                    cached.FullGroupPath = $"{parentPath}{GroupSeparator}{cached.GroupName}";
                    computeCount++;
                }
            }

            Log.Debug($"Computed full group path for {computeCount} nodes took {computeFullGroupPathElapsed.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// Flushes modified groups first, then deleted groups, then membership operations. The
        /// result holds the flushed modified ids and the distinct device ids of all flushed
        /// membership operations.
        /// </summary>
        public async Task<CacheManagerDeviceGroupSyncResult> SyncUpToDBAsync()
        {
            var groupModifieds = await DirtyGroupsModified.FlushAsync(SyncUpToDbGroupsModifiedAsync, Log, cacheSyncScheduler);
            await DirtyGroupsDeleted.FlushAsync(SyncUpToDbGroupsDeletedAsync, Log, cacheSyncScheduler);

            var operations = await DeviceInGroupOperations.FlushAsync(SyncUpToDbDeviceInGroupOperationsAsync, Log, cacheSyncScheduler);

            var output = new HashSet<int>();
            output.UnionWith(operations.SelectMany(x => x.DeviceIds));

            return new CacheManagerDeviceGroupSyncResult(output, groupModifieds);

        }

        private async Task SyncUpToDbGroupsModifiedAsync(IEnumerable<int> ids)
        {
            // The shared table is cleared first, so rows from an earlier flush are never sent
            // again.
            this.dtDeviceGroupsBulk!.Clear();
            foreach (var id in ids)
            {
                // A queued id that is no longer in the cache is skipped, for example when
                // the group was deleted after it had been marked modified.
                if (!this.CachedDeviceGroups.TryGetValue(id, out var group))
                {
                    continue;
                }

                var dr = this.dtDeviceGroupsBulk.NewRow();
                var i = 0;
                dr[i++] = group.Id;
                dr[i++] = group.GroupName;
                // A group with no parent is sent as DBNull, so the UPDATE sets ParentId to NULL.
                dr[i++] = group.ParentId.HasValue ? group.ParentId.Value : DBNull.Value;
                this.dtDeviceGroupsBulk.Rows.Add(dr);
            }

            // When no ids are still cached, no connection is opened.
            if (this.dtDeviceGroupsBulk.Rows.Count > 0)
            {
                Log.Debug($"Updating {this.dtDeviceGroupsBulk.Rows.Count} Groups...");

                this.dtDeviceGroupsBulk.AcceptChanges();
                using (var con = new Microsoft.Data.SqlClient.SqlConnection(this.dbConnectionString))
                {
                    await con.OpenAsync();

                    var cmd = new Microsoft.Data.SqlClient.SqlCommand(this.dtDeviceGroupsBulkSql, con);
                    var param = cmd.Parameters.AddWithValue("@TableParam", this.dtDeviceGroupsBulk);
                    param.SqlDbType = SqlDbType.Structured;
                    // The table type named here must have columns in the same order as
                    // dtDeviceGroupsBulk: Id, GroupName, ParentId.
                    param.TypeName = "dbo.GroupsUpdateDataType";
                    await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        private async Task SyncUpToDbGroupsDeletedAsync(IEnumerable<int> ids)
        {
            // Ids are sorted highest first into a one-column table; empty input produces no rows,
            // and no query is run.
            var dt = CreateIdListDt(ids.OrderDescending());
            if (dt.Rows.Count > 0)
            {
                Log.Debug($"Deleting {dt.Rows.Count} Groups...");

                dt.AcceptChanges();

                using (var con = new Microsoft.Data.SqlClient.SqlConnection(this.dbConnectionString))
                {
                    await con.OpenAsync();

                    // @rowCount equals the number of rows in the table, so TOP selects every id;
                    // all queued groups are deleted in one statement.
                    var cmd = new Microsoft.Data.SqlClient.SqlCommand("DELETE DeviceGroups WHERE Id IN (SELECT TOP (@rowCount) Id FROM @TableParam ORDER BY Id DESC)", con);
                    var param = cmd.Parameters.AddWithValue("@TableParam", dt);
                    param.SqlDbType = SqlDbType.Structured;
                    param.TypeName = "dbo.IdList";
                    cmd.Parameters.AddWithValue("@rowCount", dt.Rows.Count);

                    await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// Operations are collections to operation items which can only AddToGroup or RemoveFromGroup (never both)  - 
        /// operations are reordered qith their items per each group/no group (hence ay mix of operation types) into 2 types of operation to avoid 1 sql 
        /// operation per device ina a group for big device+group pairs updates
        /// </summary>
        private async Task SyncUpToDbDeviceInGroupOperationsAsync(IEnumerable<DeviceInGroupOperation> operations)
        {
            var currentBatch = new List<DeviceInGroupOperation>();
            // Starts as AddToGroup with an empty batch; if the first operation is of another type,
            // that empty batch is flushed and returns at once.
            DeviceInGroupOperationType currentBatchType = DeviceInGroupOperationType.AddToGroup;

            foreach (var op in operations)
            {
                if (currentBatchType == op.Type)
                {
                    currentBatch.Add(op);
                    continue;
                }

                await SyncUpToDbDeviceInGroupOperationsInternalAsync(currentBatchType, currentBatch);

                currentBatch.Clear();

                currentBatchType = op.Type;
                currentBatch.Add(op);
            }

            // Sends the last run, which the loop leaves unsent.
            await SyncUpToDbDeviceInGroupOperationsInternalAsync(currentBatchType, currentBatch);

            async Task SyncUpToDbDeviceInGroupOperationsInternalAsync(DeviceInGroupOperationType type, List<DeviceInGroupOperation> operations)
            {
                if (operations.Count == 0)
                {
                    return;
                }

                switch (type)
                {
                    case DeviceInGroupOperationType.AddToGroup:
                        await SyncUpToDbAddToGroupsAsync(operations);
                        break;
                    case DeviceInGroupOperationType.RemoveFromGroup:
                        await SyncUpToDbRemoveFromGroupsAsync(operations);
                        break;
                    case DeviceInGroupOperationType.RemoveFromEveryGroup:
                        await SyncUpToDbRemoveFromEveryGroupsAsync(operations);
                        break;
                    default:
                        // An unknown type throws, and the runs after it are not sent in this
                        // flush.
                        throw new ArgumentOutOfRangeException($"Unrecognize operation type {type}");
                }
            }


        }

        private async Task SyncUpToDbRemoveFromEveryGroupsAsync(IEnumerable<DeviceInGroupOperation> operations)
        {
            foreach (var operation in operations)
            {
                // Integer ids are joined into the IN list, so 3, 7 and 9 give "IN (3,7,9)"; each
                // operation is one DELETE statement.
                var ids = string.Join(',', operation.DeviceIds);
                Log.Debug($"Removing {operation.DeviceIds.Count()} Devices from every group");
                _ = await SQLHelper.ExecQueryAsync(this.dbConnectionString, $"DELETE DeviceInDeviceGroups where DeviceId IN ({ids})");
            }
        }

        private async Task SyncUpToDbRemoveFromGroupsAsync(IEnumerable<DeviceInGroupOperation> operations)
        {
            foreach (var operation in operations)
            {
                // An operation without a group id is logged and skipped, not sent.
                if (!operation.GroupId.HasValue)
                {
                    Log.Error("Invalid Remove Device From Group operation with no groupId");
                    continue;
                }

                var ids = string.Join(',', operation.DeviceIds);
                Log.Debug($"Removing {operation.DeviceIds.Count()} Devices from group {operation.GroupId}");
                _ = await SQLHelper.ExecQueryAsync(this.dbConnectionString, $"DELETE DeviceInDeviceGroups where DeviceGroupId = {operation.GroupId} and DeviceId IN ({ids})");
            }
        }

        private async Task SyncUpToDbAddToGroupsAsync(IEnumerable<DeviceInGroupOperation> operations)
        {
            // Every add operation in the run is merged into a single bulk copy.
            this.dtDeviceInDeviceGroupsBulk!.Clear();

            foreach (var operation in operations)
            {
                if (!operation.GroupId.HasValue)
                {
                    Log.Error("Invalid Add Device To Group operation with no groupId");
                    continue;
                }

                foreach (var deviceId in operation.DeviceIds)
                {
                    var dr = this.dtDeviceInDeviceGroupsBulk.NewRow();
                    var i = 0;
                    // Id is written as 0 so each row has the destination's three columns in order.
                    dr[i++] = 0;
                    dr[i++] = deviceId;
                    dr[i++] = operation.GroupId.Value;
                    this.dtDeviceInDeviceGroupsBulk.Rows.Add(dr);
                }
            }


            if (this.dtDeviceInDeviceGroupsBulk.Rows.Count > 0)
            {
                Log.Debug($"Adding {this.dtDeviceInDeviceGroupsBulk.Rows.Count} Devices to groups...");

                this.dtDeviceInDeviceGroupsBulk.AcceptChanges();

                // No column mappings are set, so columns map by position; SqlBulkCopy opens its
                // own connection from the string.
                using (var sbc = new Microsoft.Data.SqlClient.SqlBulkCopy(this.dbConnectionString))
                {
                    sbc.DestinationTableName = "dbo.DeviceInDeviceGroups";
                    await sbc.WriteToServerAsync(this.dtDeviceInDeviceGroupsBulk);
                }
            }
        }

        #region private helpers
        /// <summary>
        /// Builds the three-column table that fills the dbo.GroupsUpdateDataType parameter,
        /// together with the UPDATE that joins it to DeviceGroups by Id. Only GroupName and
        /// ParentId are written, and ids that have no row in DeviceGroups change nothing.
        /// </summary>
        private void PrepareDtDeviceGroupsBulk()
        {
            this.dtDeviceGroupsBulk = new DataTable();
            var c = new DataColumn();
            c.DataType = System.Type.GetType("System.Int32");
            c.ColumnName = "Id";
            this.dtDeviceGroupsBulk.Columns.Add(c);

            c = new DataColumn();
            c.DataType = System.Type.GetType("System.String");
            c.ColumnName = "GroupName";
            this.dtDeviceGroupsBulk.Columns.Add(c);

            c = new DataColumn();
            c.DataType = System.Type.GetType("System.Int32");
            c.ColumnName = "ParentId";
            this.dtDeviceGroupsBulk.Columns.Add(c);

            this.dtDeviceGroupsBulkSql =
@"UPDATE g SET
    GroupName = u.GroupName, ParentId = u.ParentId
FROM DeviceGroups g JOIN @TableParam u ON u.Id = g.Id";
        }

        /// <summary>
        /// Column order Id, DeviceId, DeviceGroupId must match dbo.DeviceInDeviceGroups, because
        /// the bulk copy maps by position.
        /// </summary>
        private void PrepareDtDeviceInDeviceGroupsBulk()
        {
            this.dtDeviceInDeviceGroupsBulk = new DataTable();
            var c = new DataColumn();
            c.DataType = System.Type.GetType("System.Int32");
            c.ColumnName = "Id";
            c.AutoIncrement = true;
            this.dtDeviceInDeviceGroupsBulk.Columns.Add(c);

            c = new DataColumn();
            c.DataType = System.Type.GetType("System.Int32");
            c.ColumnName = "DeviceId";
            this.dtDeviceInDeviceGroupsBulk.Columns.Add(c);

            c = new DataColumn();
            c.DataType = System.Type.GetType("System.Int32");
            c.ColumnName = "DeviceGroupId";
            this.dtDeviceInDeviceGroupsBulk.Columns.Add(c);
        }

        /// <summary>
        /// Builds the one-column table for the dbo.IdList parameter, keeping the input order; empty
        /// input gives a table with no rows.
        /// </summary>
        private static DataTable CreateIdListDt(IEnumerable<int> idList)
        {
            var dt = new DataTable();
            var dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.Int32");
            dc.ColumnName = "Id";
            dt.Columns.Add(dc);

            foreach (var item in idList)
            {
                DataRow dr = dt.NewRow();
                dr[0] = item;
                dt.Rows.Add(dr);
            }

            return dt;
        }

        #endregion
    }
}
