using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Cache
{
    /// <summary>
    /// Holds device groups as a tree of parent and child groups.
    /// </summary>
    public interface ICacheManagerDeviceGroup
    {
        /// <summary>
        /// The character used to join group names when building full paths.
        /// </summary>
        char GroupSeparator { get; }
        Task InitAsync(string dbConnectionString, ICacheSyncScheduler cacheSyncScheduler);

        /// <summary>
        /// Builds the group tree from the type and group lookup; run it after InitAsync.
        /// </summary>
        void InitGroupTree(TypeGroupTreeLookup typeGroupTreeLookup);

        /// <summary>
        /// Returned collection is a clone of the group stored in the cache
        /// </summary>
        IEnumerable<IDeviceGroup> GetGroupsByIds(IEnumerable<int> ids);

        /// <summary>
        /// Returned collection is a clone of the group stored in the cache
        /// </summary>
        IDeviceGroup GetGroupById(int id);

        /// <summary>
        /// Returned collection is a clone of the group stored in the cache
        /// </summary>
        IEnumerable<IDeviceGroup> GetGroupsByName(string name);

        /// <summary>
        /// Used for main feature set, updates group, updates the enablement settings
        /// of device groups and triggers a flush of Device Groups.
        /// 
        /// This method DOES NOT trigger a membership re-evaluation
        /// </summary>
        void UpsertDeviceGroupInMemory(IDeviceGroup group);

        /// <summary>
        /// Check the new name with IsGroupNameUnique first, since names must be unique among groups
        /// with the same parent.
        /// </summary>
        void RenameDeviceGroup(int id, string name);

        /// <summary>
        /// Uniqueness is checked only among groups under the same parent; a null parentId means
        /// root level.
        /// </summary>
        bool IsGroupNameUnique(string name, int? parentId);

        HashSet<int> GetAllGroupIdsForDevice(int deviceId);
        List<int> GetDeviceIdsByGroupId(int groupId);
        /// <summary>
        /// filterGroupIdsFn can narrow the set of group ids in the tree before their devices are
        /// gathered.
        /// </summary>
        HashSet<int> GetDeviceIdsInGroupTree(int groupId, System.Func<HashSet<int>, HashSet<int>> filterGroupIdsFn = null);
        /// <summary>
        /// DeleteGroup removes one group, while DeleteGroupTree also removes the groups below it.
        /// </summary>
        void DeleteGroup(int groupId);
        void DeleteGroupTree(int groupId);
        void DeleteDevices(int[] deviceIds);
        void AddDevicesToGroup(IList<int> deviceIds, int groupId);
        void RemoveDevicesFromGroup(IList<int> deviceIds, int groupId);
        void RemoveDevicesFromEveryGroup(IList<int> deviceIds);
        /// <summary>
        /// Returns false when the root of the group cannot be found.
        /// </summary>
        bool TryGetRootIdOfGroup(int groupId, out int rootId);
        /// <summary>
        /// The IncludeSelf variants also return the starting groups.
        /// </summary>
        HashSet<int> GetAllSubGroupsIncludeSelf(IEnumerable<int> groupIds);
        HashSet<int> GetAllSubGroups(IEnumerable<int> groupIds);
        List<int> GetAllParentGroupsIncludeSelf(int groupId);
        Dictionary<int, string> GetFullGroupPaths(IEnumerable<int> groupIds);

        /// <summary>
        /// Asynchronously synchronizes changes to the database
        /// Event OnAfterSyncToDB will be triggered after data is successfully flushed to db
        /// ReturnValue: If device membership has changed it return a DeviceMembershipChangesData, otherwise it return
        /// null;
        /// </summary>
        /// <returns>DeviceMembershipChangesData on membership change, otherwise null</returns>
        Task<CacheManagerDeviceGroupSyncResult> SyncUpToDBAsync();
    }
}
