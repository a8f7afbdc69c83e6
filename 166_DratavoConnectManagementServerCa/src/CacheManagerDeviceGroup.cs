/*
 * Keeps an in-memory write-back cache of device groups, their parent/child tree and device
 * memberships, and loads it from the database at startup. Reads are served from memory. Each
 * change updates memory first and queues the affected ids or operations in one of three
 * double-buffered queues. SyncBackBufferAsync later flushes those queues to SQL in a fixed order.
 * A read/write lock guards updates that touch the group dictionary, the tree lookup and the
 * computed full paths together. InitGroupTree must run before InitAsync, because InitAsync uses
 * the tree lookup that only InitGroupTree assigns.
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
using Microsoft.Data.SqlClient;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Cache.Orchestration;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Cache;

public class CacheManagerDeviceGroup : OrchestratorDrivenCachesManager<int>, ICacheManagerDeviceGroup
{
    #region Instance Private Fields
    /// <summary>
    /// One logger for all instances, named after the declaring type found by reflection.
    /// </summary>
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodInfo.GetCurrentMethod()?.DeclaringType);
    
    /// <summary>
    /// Group id to cached group. Single lookups read it without the lock; updates that also change
    /// the tree or paths take the write lock.
    /// </summary>
    private readonly ConcurrentDictionary<int, CachedDeviceGroup> CachedDeviceGroups = new();
    /// <summary>
    /// With NoRecursion, a method holding this lock must not call another method that takes it
    /// again, or the call throws.
    /// </summary>
    private readonly ReaderWriterLockSlim CachedDeviceGroupsLock = new (LockRecursionPolicy.NoRecursion);
    // Tracks which devices are part of which groups (and vice versa for easy query and manipulation)
    private readonly CachedDeviceInDeviceGroup CachedGroupOfDevices = new ();
    // Tracks reads, delta updates and sync-ups to DB till the changes are finally pushed back to DB (flushed to DB) during the sync operation
    private readonly DoubleBufferedCacheHash<int> DirtyGroupsModified;
    /// <summary>
    /// Ids of deleted groups waiting to be removed from the DeviceGroups table.
    /// </summary>
    private readonly DoubleBufferedCacheList<int> DirtyGroupsDeleted;
    /// <summary>
    /// Ordered add, remove and remove-everywhere membership operations, replayed to
    /// DeviceInDeviceGroups in the order they were queued.
    /// </summary>
    private readonly DoubleBufferedCacheList<DeviceInGroupOperation> DeviceInGroupOperations;
    // prepared sql statement to update groups in bulk
    private string dbConnectionString;
    /// <summary>
    /// UPDATE statement that joins the table-valued parameter to DeviceGroups, built once in
    /// PrepareDtDeviceGroupsBulk.
    /// </summary>
    private string dtDeviceGroupsBulkSql;
    /// <summary>
    /// Reused for every group-modified flush and cleared before each one, so two flushes must not
    /// run at the same time.
    /// </summary>
    private DataTable dtDeviceGroupsBulk;
    /// <summary>
    /// Reused row buffer for bulk membership inserts, cleared at the start of each add batch.
    /// </summary>
    private DataTable dtDeviceInDeviceGroupsBulk;
    private ICacheSyncScheduler cacheSyncScheduler;
    #endregion
    
    #region Instance Properties
    /// <summary>
    /// Joins names into full paths; a root named "Site" gets "/Site" and its child "Lab" gets
    /// "/Site/Lab".
    /// </summary>
    public char GroupSeparator => '/';

    /// <summary>
    /// Handed to the orchestrator-driven base class, which drives these three queues through its
    /// sync cycle.
    /// </summary>
    protected override IEnumerable<IOrchestratorDrivenCache> Caches { get; }

    protected override string Name => nameof(CacheManagerDeviceGroup);

    /// <summary>
    /// Assigned only by InitGroupTree; every tree query in this class goes through it.
    /// </summary>
    private TypeGroupTreeLookup typeGroupTreeLookup { get; set; }
    #endregion
    
    #region Constructors
    public CacheManagerDeviceGroup(ITelemetryService telemetryService, IResourceTracker resourceTracker)
    {
        // The same telemetry and resource tracker are passed to each queue along with its own
        // name.
        DirtyGroupsModified = new("DirtyGroupsModified", telemetryService, resourceTracker, 1000);
        DirtyGroupsDeleted = new("DirtyGroupsDeleted", telemetryService, resourceTracker, 1000);
        DeviceInGroupOperations = new("DeviceInGroupOperations", telemetryService, resourceTracker, 1000);
        // The order here matches the order in which SyncBackBufferAsync flushes the queues.
        Caches = [DirtyGroupsModified, DirtyGroupsDeleted, DeviceInGroupOperations];
    }
    #endregion
    
    #region Instance Methods
    /// <summary>
    /// Startup sequence: store the scheduler, register with the orchestrator, build the reusable
    /// bulk tables, read all groups and memberships on one connection, then build the tree and
    /// compute every full path.
    /// </summary>
    public async Task InitAsync(string dbConnectionString, ICacheSyncScheduler cacheSyncScheduler, ICachesSyncOrchestrator<int> cacheSyncOrchestrator)
    {
        this.cacheSyncScheduler = cacheSyncScheduler;
        // Registration happens before any data is loaded.
        RegisterCachesSyncOrchestrator(cacheSyncOrchestrator);
        this.dbConnectionString = dbConnectionString;
        // prepared sql statement to update groups in bulk
        PrepareDtDeviceGroupsBulk();
        PrepareDtDeviceInDeviceGroupsBulk();
        
        // Collected while reading so the tree lookup can be built in one call after all rows are
        // loaded.
        var childToParents = new List<(int childId, int? parentId)>();
        
        // Load DeviceGroups
        await using (var conn = new SqlConnection(dbConnectionString))
        {
            await conn.OpenAsync();
            var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT g.Id, g.GroupName, g.ParentId FROM DeviceGroups g";
            using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var cachedDeviceGroup = new CachedDeviceGroup
                    {
                        Id = Convert.ToInt32(reader["Id"]),
                        GroupName = reader["GroupName"].ToString(),
                        ParentId = reader["ParentId"] != DBNull.Value ? Convert.ToInt32(reader["ParentId"]) : null
                    };
                    // The indexer overwrites silently, so a repeated Id keeps the last row read.
                    CachedDeviceGroups[cachedDeviceGroup.Id] = cachedDeviceGroup;
                    childToParents.Add((cachedDeviceGroup.Id, cachedDeviceGroup.ParentId));
                }
            }
            
            // Load DeviceInDeviceGroups
            cmd = conn.CreateCommand();
            // Only the DeviceId and DeviceGroupId columns are read, by name.
            cmd.CommandText = "SELECT * FROM DeviceInDeviceGroups";
            using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var deviceId = Convert.ToInt32(reader["DeviceId"]);
                    var groupId = Convert.ToInt32(reader["DeviceGroupId"]);
                    // Memberships are added straight to the lookup and never queued, because they
                    // already exist in the database.
                    CachedGroupOfDevices.AddDeviceToGroup(deviceId, groupId);
                }
            }
        }
        
        // The tree has to be complete before paths are computed, since each path depends on its
        // parent's path.
        typeGroupTreeLookup.SetGroups(childToParents);
        
        // compute the full group path for each group for all regions starting at roots
        var rootIds = typeGroupTreeLookup.GetAllGroupRoots();
        // Starting from every root and walking down covers every group in the tree.
        foreach (var rootId in rootIds)
        {
            ComputeFullGroupPathForSubtree(rootId);
        }
    }
    
    public void InitGroupTree(TypeGroupTreeLookup typeGroupTreeLookup)
    {
        this.typeGroupTreeLookup = typeGroupTreeLookup;
    }
    
    public IEnumerable<IDeviceGroup> GetGroupsByIds(IEnumerable<int> ids)
    {
        // Unknown ids are dropped instead of returned as null, so the result can be shorter than
        // the input.
        return ids.Select(id => CachedDeviceGroups.TryGetValue(id, out var value) ? value : null).Where(x => x != null);
    }
    
    public IDeviceGroup GetGroupById(int id)
    {
        // Returns null for an unknown id.
        CachedDeviceGroups.TryGetValue(id, out var ret);
        return ret;
    }
    
    public IEnumerable<IDeviceGroup> GetGroupsByName(string name)
    {
        // Matches case-sensitive substrings; for example, "Lab" matches "Main Lab" but not "main
        // lab".
        return CachedDeviceGroups.Values.Where(x => x.GroupName.Contains(name, StringComparison.InvariantCulture));
    }
    
    /// <summary>
    /// Changes only memory and the tree; nothing is queued for the database, unlike
    /// RenameDeviceGroup.
    /// </summary>
    public void UpsertDeviceGroupInMemory(IDeviceGroup group)
    {
        CachedDeviceGroupsLock.EnterWriteLock();
        try
        {
            // Update memory cache
            CachedDeviceGroups.AddOrUpdate(group.Id, _ => new CachedDeviceGroup(group.Id, group.GroupName, group.ParentId), (id, existing) =>
            {
                existing.Id = id;
                existing.GroupName = group.GroupName;
                existing.ParentId = group.ParentId;
                return existing;
            });
            
            // Update tree
            typeGroupTreeLookup.UpdateGroupTree(group.Id, group.ParentId);
            // compute the full group path for the group and its subtree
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
            // Throws KeyNotFoundException for an unknown id, and the finally block still releases
            // the lock.
            CachedDeviceGroups[id].GroupName = name;
            // Only the group id is queued; the current name is read from the cache when the queue
            // is flushed.
            DirtyGroupsModified.AddItem(id);
            // compute the full group path for the group and its subtree
            ComputeFullGroupPathForSubtree(id);
        }
        finally
        {
            CachedDeviceGroupsLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Checks only siblings: the direct children of parentId, or the roots when parentId is null.
    /// Names are trimmed and compared without case, so " lab " clashes with "Lab". Ids missing from
    /// the cache become null and never match a non-null name.
    /// </summary>
    public bool IsGroupNameUnique(string name, int? parentId)
    {
        CachedDeviceGroupsLock.EnterReadLock();
        try
        {
            return (parentId.HasValue
                    ? typeGroupTreeLookup.GetGroupDirectChilren(parentId.Value)
                    : typeGroupTreeLookup.GetAllGroupRoots())
                .Select(x => CachedDeviceGroups.TryGetValue(x, out var value)
                    ? value
                    : null)
                .All(x => !string.Equals(x?.GroupName?.Trim(), name?.Trim(),
                    StringComparison.InvariantCultureIgnoreCase));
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
    /// Expands groupId to itself and all its descendants, lets the optional filter narrow that set,
    /// then merges the devices of each remaining group. A device in several of these groups appears
    /// once.
    /// </summary>
    public HashSet<int> GetDeviceIdsInGroupTree(int groupId, Func<HashSet<int>, HashSet<int>> filterGroupIdsFn = null)
    {
        var allGroups = GetAllSubGroupsIncludeSelf([groupId]);
        if (filterGroupIdsFn != null)
            allGroups = filterGroupIdsFn(allGroups);

        var retDeviceIds = new HashSet<int>();
        foreach (var id in allGroups)
        {
            retDeviceIds.UnionWith(CachedGroupOfDevices.GetDevicesByGroup(id));
        }
        return retDeviceIds;
    }
    
    /// <summary>
    /// Removes one group and moves its direct children and its devices up to the deleted group's
    /// parent. An id not in the cache is a no-op.
    /// </summary>
    public void DeleteGroup(int groupId)
    {
        CachedDeviceGroupsLock.EnterWriteLock();
        try
        {
            if (!CachedDeviceGroups.TryRemove(groupId, out var cachedDeviceGroup))
                return;
            // The returned ids are the promoted children. Each one must still be in the cache, or
            // the indexer on the next line throws.
            var modifiedGroups = typeGroupTreeLookup.RemoveGroupAndPromoteChildren(groupId);
            foreach (var id in modifiedGroups)
            {
                CachedDeviceGroups[id].ParentId = cachedDeviceGroup.ParentId;
            }
            // The children are queued as modified so their new ParentId is written on the next
            // flush.
            DirtyGroupsModified.UnionWith(modifiedGroups);
            // Devices move to the parent when there is one. The Remove operation is queued before
            // the Add, so the flush replays them in that order.
            if (CachedGroupOfDevices.TryDeleteGroup(groupId, cachedDeviceGroup.ParentId, out var deletedDevices) && deletedDevices.Count > 0)
            {
                DeviceInGroupOperations.AddItem(DeviceInGroupOperation.Remove(deletedDevices, groupId));
                if (cachedDeviceGroup.ParentId.HasValue)
                    DeviceInGroupOperations.AddItem(DeviceInGroupOperation.Add(deletedDevices, cachedDeviceGroup.ParentId.Value));
            }
            DirtyGroupsDeleted.AddItem(groupId);
            // update full group path for all groups affected by the above
            foreach (var id in modifiedGroups)
            {
                ComputeFullGroupPathForSubtree(id);
            }
        }
        finally
        {
            CachedDeviceGroupsLock.ExitWriteLock();
        }
    }
    
    /// <summary>
    /// Removes a group and all its descendants, together with their memberships. No paths are
    /// recomputed because none of the affected groups remain.
    /// </summary>
    public void DeleteGroupTree(int groupId)
    {
        CachedDeviceGroupsLock.EnterWriteLock();
        try
        {
            var affectedGroups = typeGroupTreeLookup.RemoveGroupTree(groupId);
            // Queues the ids from highest to lowest, the same order SyncUpToDbGroupsDeletedAsync
            // deletes in.
            foreach (var id in affectedGroups.OrderDescending())
            {
                CachedDeviceGroups.TryRemove(id, out _);
                DirtyGroupsDeleted.AddItem(id);
            }
            foreach (var id in affectedGroups)
            {
                // A null parent means the devices are only removed and are not moved to any other
                // group.
                if (CachedGroupOfDevices.TryDeleteGroup(id, null, out var deletedDevices) && deletedDevices.Count > 0)
                {
                    DeviceInGroupOperations.AddItem(DeviceInGroupOperation.Remove(deletedDevices, id));
                }
            }
        }
        finally
        {
            CachedDeviceGroupsLock.ExitWriteLock();
        }
    }
    
    /// <summary>
    /// Updates only the membership lookup; nothing is queued for the database here.
    /// </summary>
    public void DeleteDevices(int[] deviceIds)
    {
        CachedGroupOfDevices.DeleteDevices(deviceIds);
    }
    
    /// <summary>
    /// Empty lists return early, so no empty operation is queued. These membership methods do not
    /// take the group lock.
    /// </summary>
    public void AddDevicesToGroup(IList<int> deviceIds, int groupId)
    {
        if (deviceIds.Count == 0)
            return;
        
        CachedGroupOfDevices.AddDevicesToGroup(deviceIds, groupId);
        DeviceInGroupOperations.AddItem(DeviceInGroupOperation.Add(deviceIds, groupId));
    }
    
    public void RemoveDevicesFromGroup(IList<int> deviceIds, int groupId)
    {
        if (deviceIds.Count == 0)
            return;
        
        CachedGroupOfDevices.RemoveDevicesFromGroup(deviceIds, groupId);
        DeviceInGroupOperations.AddItem(DeviceInGroupOperation.Remove(deviceIds, groupId));
    }
    
    public void RemoveDevicesFromEveryGroup(IList<int> deviceIds)
    {
        if (deviceIds.Count == 0)
            return;
        
        // RemoveEverywhere carries no group id and is flushed as a delete by device id alone.
        CachedGroupOfDevices.RemoveDevicesFromEveryGroup(deviceIds);
        DeviceInGroupOperations.AddItem(DeviceInGroupOperation.RemoveEverywhere(deviceIds));
    }

    public bool TryGetRootIdOfGroup(int groupId, out int rootId)
    {
        return typeGroupTreeLookup.TryGetRootIdOfGroup(groupId, out rootId);
    }
    
    public HashSet<int> GetAllSubGroupsIncludeSelf(IEnumerable<int> groupIds)
    {
        return typeGroupTreeLookup.GetAllSubGroupsIncludeSelf(groupIds);
    }
    
    public HashSet<int> GetAllSubGroups(IEnumerable<int> groupIds)
    {
        return typeGroupTreeLookup.GetAllSubGroups(groupIds);
    }
    
    public List<int> GetAllParentGroupsIncludeSelf(int groupId)
    {
        return typeGroupTreeLookup.GetAllParentGroupsIncludeSelf(groupId);
    }
    
    public Dictionary<int, string> GetFullGroupPathsByIds(IEnumerable<int> groupIds)
    {
        CachedDeviceGroupsLock.EnterReadLock();
        try
        {
            // Distinct keeps ToDictionary from throwing on repeated ids. Unknown ids map to an
            // empty string instead of being dropped.
            return groupIds.Distinct().ToDictionary(id => id, id => CachedDeviceGroups.TryGetValue(id, out var cachedGroup) ? cachedGroup.FullGroupPath : string.Empty);
        }
        finally
        {
            CachedDeviceGroupsLock.ExitReadLock();
        }
    }
    
    /// <summary>
    /// Groups whose paths differ only in case share a key: "/Site/Lab" with id 3 and "/site/LAB"
    /// with id 7 both land under "/site/lab" as [3, 7].
    /// </summary>
    public Dictionary<string, IEnumerable<int>> GetGroupPathToGroupIdMap()
    {
        CachedDeviceGroupsLock.EnterReadLock();
        try
        {
            var ret = new Dictionary<string, IEnumerable<int>>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var pair in CachedDeviceGroups.Values)
            {
                ((List<int>)ret.GetOrAdd(pair.FullGroupPath.ToLower(), new List<int>())).Add(pair.Id);
            }
            return ret;
        }
        finally
        {
            CachedDeviceGroupsLock.ExitReadLock();
        }
    }
    
    /// <summary>
    /// Compute full group path for each group in the tree starting at the given node (synchronous only)
    /// </summary>
    private void ComputeFullGroupPathForSubtree(int startingNode)
    {
        var sw = Stopwatch.StartNew();

        // Map node->fullname
        var count = 0;
        
        foreach (var (childId, parentId) in typeGroupTreeLookup.WalkGroupTreeBfs(startingNode))
        {
            // Defensive: some tests may remove/purge groups without updating the typeGroupTreeLookup.
            // Ensure we don't assume an entry exists in the cache.
            if (!CachedDeviceGroups.TryGetValue(childId, out var cachedChild))
                continue;

            var parentFullPath = string.Empty;
            // For a root, or a parent missing from the cache, the path starts from an empty
            // string, which gives "/Name".
            if (parentId.HasValue && CachedDeviceGroups.TryGetValue(parentId.Value, out var cachedParent))
                parentFullPath = cachedParent.FullGroupPath;

            cachedChild.FullGroupPath = $"{parentFullPath}{GroupSeparator}{cachedChild.GroupName}";

            count++;
        }

        Log.Debug($"Computed full group path for {count} nodes took {sw.ElapsedMilliseconds}ms");
    }
    
    /// <summary>
    /// Flushes the three queues in order: modified groups, deleted groups, then memberships.
    /// Writing modified groups first means promoted children already name their new parent when
    /// their old parent is deleted. Any failure is logged with its stage and rethrown.
    /// </summary>
    protected override async Task SyncBackBufferAsync(ICachesSyncResults<int> syncResults)
    {
        // Counts the stages that finished, so the log shows which flush failed: 0 is modified, 1
        // is deleted, 2 is memberships.
        var index = 0;
        try
        {
            // Flushed group ids are added to the shared results under ModifiedGroups.
            var modifiedGroups = syncResults.GetResultHashSet(CacheContentTagId.ModifiedGroups);
            await DirtyGroupsModified.FlushBackBufferAsync(
                resultHandler: modifiedGroups.UnionWith,
                dbWriteAsyncFn: SyncUpToDbGroupsModifiedAsync,
                cacheSyncScheduler: cacheSyncScheduler);
            index++;
            
            // No result handler is passed, so deleted ids are not reported in the sync results.
            await DirtyGroupsDeleted.FlushBackBufferAsync(
                dbWriteAsyncFn: SyncUpToDbGroupsDeletedAsync,
                cacheSyncScheduler: cacheSyncScheduler);
            index++;

            var modifiedDevices = syncResults.GetResultHashSet(CacheContentTagId.ModifiedDevices);
            await DeviceInGroupOperations.FlushBackBufferAsync(
                resultHandler: flushed => modifiedDevices.UnionWith(flushed.SelectMany(x => x.DeviceIds)),
                dbWriteAsyncFn: SyncUpToDbDeviceInGroupOperationsAsync,
                cacheSyncScheduler: cacheSyncScheduler);
        }
        catch (Exception e)
        {
            Log.Error($"Failed to sync buffer index = {index}", e);
            throw;
        }
    }
    
    private async Task SyncUpToDbGroupsModifiedAsync(IEnumerable<int> ids)
    {
        // Clears the shared table, so rows from the previous flush are not sent again.
        dtDeviceGroupsBulk.Clear();
        foreach (var id in ids)
        {
            // A group deleted after it was queued as modified is skipped.
            if (!CachedDeviceGroups.TryGetValue(id, out var group))
            {
                continue;
            }
            var row = dtDeviceGroupsBulk.NewRow();
            var i = 0;
            // The values are filled by position and must follow the column order set in
            // PrepareDtDeviceGroupsBulk.
            row[i++] = group.Id;
            row[i++] = group.GroupName;
            // A null ParentId is sent as DBNull so the column is stored as NULL.
            row[i++] = group.ParentId.HasValue ? group.ParentId.Value : DBNull.Value;
            dtDeviceGroupsBulk.Rows.Add(row);
        }

        if (dtDeviceGroupsBulk.Rows.Count > 0)
        {
            Log.Debug($"Updating {dtDeviceGroupsBulk.Rows.Count} Groups...");

            dtDeviceGroupsBulk.AcceptChanges();
            
            await using var sqlConnection = new SqlConnection(dbConnectionString);
            await sqlConnection.OpenAsync();
            var sqlCommand = new SqlCommand(dtDeviceGroupsBulkSql, sqlConnection);
            
            var parameter = sqlCommand.Parameters.AddWithValue("@TableParam", dtDeviceGroupsBulk);
            parameter.SqlDbType = SqlDbType.Structured;
            parameter.TypeName = "dbo.GroupsUpdateDataType";

            // The statement joins on Id, so ids that have no DeviceGroups row change nothing and
            // are not inserted.
            await sqlCommand.ExecuteNonQueryAsync();
        }
    }
    
    private async Task SyncUpToDbGroupsDeletedAsync(IEnumerable<int> ids)
    {
        // Important: Delete Ids in descending order to avoid child groups existing with non-existing parents in db in case the delete breaks midway
        var dt = CreateIdListDt(ids.OrderDescending());
        if (dt.Rows.Count > 0)
        {
            Log.Debug($"Deleting {dt.Rows.Count} Groups...");

            dt.AcceptChanges();

            await using var sqlConnection = new SqlConnection(dbConnectionString);
            await sqlConnection.OpenAsync();
            var sqlCommand = new SqlCommand("DELETE DeviceGroups WHERE Id IN (SELECT TOP (@rowCount) Id FROM @TableParam ORDER BY Id DESC)", sqlConnection);
            
            var parameter = sqlCommand.Parameters.AddWithValue("@TableParam", dt);
            parameter.SqlDbType = SqlDbType.Structured;
            parameter.TypeName = "dbo.IdList";

            // rowCount equals the number of rows passed, so TOP keeps every id in the parameter.
            sqlCommand.Parameters.AddWithValue("@rowCount", dt.Rows.Count);
            await sqlCommand.ExecuteNonQueryAsync();
        }
    }
    
    /// <summary>
    /// Splits the queue into runs of consecutive operations with the same type, so the order across
    /// types is kept. For [Add, Add, Remove, Add] the runs are Add×2, Remove×1, Add×1.
    /// </summary>
    private async Task SyncUpToDbDeviceInGroupOperationsAsync(IEnumerable<DeviceInGroupOperation> operations)
    {
        // We do sync op in batches: consecutive operations of the same type are sent to the DB in 1 batch.
        var currentBatch = new List<DeviceInGroupOperation>();
        // If the first operation is not an add, the empty Add run is flushed first and skipped by
        // the Count check.
        var type = DeviceInGroupOperationType.AddToGroup;
        foreach (var op in operations)
        {
            if (type == op.Type)
            {
                currentBatch.Add(op);
            }
            else
            {
                await SyncUpToDbDeviceInGroupOperationsInternalAsync(type, currentBatch);
                // The list is cleared only after the awaited write, so the batch is not changed
                // while it is in use.
                currentBatch.Clear();
                type = op.Type;
                currentBatch.Add(op);
            }
        }
        // Writes the last run, which the loop never flushes.
        await SyncUpToDbDeviceInGroupOperationsInternalAsync(type, currentBatch);
    }
    
    private async Task SyncUpToDbDeviceInGroupOperationsInternalAsync(DeviceInGroupOperationType type, List<DeviceInGroupOperation> operations)
    {
        if (operations.Count > 0)
        {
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
                    throw new ArgumentOutOfRangeException($"Unrecognize operation type {type}");
            }
        }
    }
    
    /// <summary>
    /// Sends one DELETE per operation. Device ids [4, 9] become "IN (4,9)".
    /// </summary>
    private async Task SyncUpToDbRemoveFromEveryGroupsAsync(IEnumerable<DeviceInGroupOperation> operations)
    {
        foreach (var op in operations)
        {
            var deviceIdListSql = string.Join(",", op.DeviceIds);
            Log.Debug($"Removing {op.DeviceIds.Count()} Devices from every group");
            await SQLHelper.ExecQueryAsync(dbConnectionString, $"DELETE DeviceInDeviceGroups where DeviceId IN ({deviceIdListSql})");
        }
    }

    private async Task SyncUpToDbRemoveFromGroupsAsync(IEnumerable<DeviceInGroupOperation> operations)
    {
        foreach (var op in operations)
        {
            // An operation without a group id is logged and skipped, and the rest of the batch
            // still runs.
            if (op.GroupId == null)
            {
                Log.Error("Invalid Remove Device From Group operation with no groupId");
                continue;
            }
            var deviceIdListSql = string.Join(",", op.DeviceIds);
            Log.Debug($"Removing {op.DeviceIds.Count()} Devices from group {op.GroupId}");
            await SQLHelper.ExecQueryAsync(dbConnectionString, $"DELETE DeviceInDeviceGroups where DeviceGroupId = {op.GroupId} and DeviceId IN ({deviceIdListSql})");
        }
    }
    
    // ------ BATCHED UPDATES ------
    
    private async Task SyncUpToDbAddToGroupsAsync(IEnumerable<DeviceInGroupOperation> operations)
    {
        // Rows from every add operation in the run are collected into one table and written with a
        // single bulk copy.
        dtDeviceInDeviceGroupsBulk.Clear();
        foreach (var op in operations)
        {
            if (op.GroupId == null)
            {
                Log.Error("Invalid Add Device To Group operation with no groupId");
                continue;
            }

            foreach (var deviceId in op.DeviceIds)
            {
                var dr = dtDeviceInDeviceGroupsBulk.NewRow();
                var i = 0;
                dr[i++] = 0; // unused but needed to allow repeated id for bulk insert
                dr[i++] = deviceId;
                dr[i++] = op.GroupId.Value;
                dtDeviceInDeviceGroupsBulk.Rows.Add(dr);
            }
        }
        
        if (dtDeviceInDeviceGroupsBulk.Rows.Count > 0)
        {
            Log.Debug($"Adding {dtDeviceInDeviceGroupsBulk.Rows.Count} Devices to groups...");

            dtDeviceInDeviceGroupsBulk.AcceptChanges();
            
            // No column mappings are set, so SqlBulkCopy maps by position and the three columns
            // must line up with dbo.DeviceInDeviceGroups.
            using var sqlBulkCopy = new SqlBulkCopy(dbConnectionString);
            sqlBulkCopy.DestinationTableName = "dbo.DeviceInDeviceGroups";
            await sqlBulkCopy.WriteToServerAsync(dtDeviceInDeviceGroupsBulk);
        }
    }
    
    #region WRITE-BACK-CACHE HELPERS
    /// <summary>
    /// Builds the Id, GroupName, ParentId columns, whose order must match dbo.GroupsUpdateDataType
    /// and the rows filled in SyncUpToDbGroupsModifiedAsync.
    /// </summary>
    private void PrepareDtDeviceGroupsBulk()
    {
        dtDeviceGroupsBulk = new DataTable();
        dtDeviceGroupsBulk.Columns.Add(new DataColumn { DataType = Type.GetType("System.Int32"), ColumnName = "Id" });
        dtDeviceGroupsBulk.Columns.Add(new DataColumn { DataType = Type.GetType("System.String"), ColumnName = "GroupName" });
        dtDeviceGroupsBulk.Columns.Add(new DataColumn { DataType = Type.GetType("System.Int32"), ColumnName = "ParentId" });

        dtDeviceGroupsBulkSql = "UPDATE g SET\r\n    GroupName = u.GroupName, ParentId = u.ParentId\r\nFROM DeviceGroups g JOIN @TableParam u ON u.Id = g.Id";
    }

    private void PrepareDtDeviceInDeviceGroupsBulk()
    {
        dtDeviceInDeviceGroupsBulk = new DataTable();
        // The Id column only fills the first position in the column layout; each row sets it to 0.
        dtDeviceInDeviceGroupsBulk.Columns.Add(new DataColumn { DataType = Type.GetType("System.Int32"), ColumnName = "Id", AutoIncrement = true });
        dtDeviceInDeviceGroupsBulk.Columns.Add(new DataColumn { DataType = Type.GetType("System.Int32"), ColumnName = "DeviceId" });
        dtDeviceInDeviceGroupsBulk.Columns.Add(new DataColumn { DataType = Type.GetType("System.Int32"), ColumnName = "DeviceGroupId" });
    }

    /// <summary>
    /// Builds the single-column Id table passed as dbo.IdList, with rows in the order the ids are
    /// given.
    /// </summary>
    private static DataTable CreateIdListDt(IEnumerable<int> idList)
    {
        var dt = new DataTable();
        var idColumn = new DataColumn { DataType = Type.GetType("System.Int32"), ColumnName = "Id" };
        dt.Columns.Add(idColumn);
        foreach (var id in idList)
        {
            var dr = dt.NewRow();
            dr[0] = id;
            dt.Rows.Add(dr);
        }

        return dt;
    }
    #endregion
    #endregion
}
