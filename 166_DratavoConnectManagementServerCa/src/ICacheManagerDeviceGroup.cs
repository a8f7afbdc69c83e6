/*
 * Contract for the in-memory device group cache: group lookup, renaming and deletion, device
 * membership, and navigation of the group tree through parents and subgroups. InitAsync takes the
 * same scheduler and sync orchestrator as the other caches' InitAsync, while InitGroupTree takes
 * the TypeGroupTreeLookup type that ICacheManager.GetTypeGroupTreeLookup returns.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Cache.Orchestration;

namespace Dratavo.Connect.ManagementServer.Cache
{
    public interface ICacheManagerDeviceGroup
    {
        char GroupSeparator { get; }

        Task InitAsync(string dbConnectionString, ICacheSyncScheduler cacheSyncScheduler, ICachesSyncOrchestrator<int> cacheSyncOrchestrator);
        void InitGroupTree(TypeGroupTreeLookup typeGroupTreeLookup);
        IEnumerable<IDeviceGroup> GetGroupsByIds(IEnumerable<int> ids);
        IDeviceGroup GetGroupById(int id);
        IEnumerable<IDeviceGroup> GetGroupsByName(string name);
        void UpsertDeviceGroupInMemory(IDeviceGroup group);
        void RenameDeviceGroup(int id, string name);
        /// <summary>
        /// parentId is nullable, so uniqueness can be asked for a group without a parent.
        /// </summary>
        bool IsGroupNameUnique(string name, int? parentId);
        HashSet<int> GetAllGroupIdsForDevice(int deviceId);
        List<int> GetDeviceIdsByGroupId(int groupId);
        /// <summary>
        /// The optional filter maps a set of group ids to a set of group ids and defaults to null.
        /// </summary>
        HashSet<int> GetDeviceIdsInGroupTree(int groupId, System.Func<HashSet<int>, HashSet<int>> filterGroupIdsFn = null);
        void DeleteGroup(int groupId);
        void DeleteGroupTree(int groupId);
        void DeleteDevices(int[] deviceIds);
        /// <summary>
        /// These three membership calls share their names with DeviceInGroupOperationType's
        /// members.
        /// </summary>
        void AddDevicesToGroup(IList<int> deviceIds, int groupId);
        void RemoveDevicesFromGroup(IList<int> deviceIds, int groupId);
        void RemoveDevicesFromEveryGroup(IList<int> deviceIds);
        /// <summary>
        /// Follows the Try pattern: rootId is meaningful only when this returns true.
        /// </summary>
        bool TryGetRootIdOfGroup(int groupId, out int rootId);
        HashSet<int> GetAllSubGroupsIncludeSelf(IEnumerable<int> groupIds);
        HashSet<int> GetAllSubGroups(IEnumerable<int> groupIds);
        List<int> GetAllParentGroupsIncludeSelf(int groupId);
        Dictionary<int, string> GetFullGroupPathsByIds(IEnumerable<int> groupIds);
        /// <summary>
        /// Each path maps to a sequence of ids, so one path string can resolve to several groups.
        /// </summary>
        Dictionary<string, IEnumerable<int>> GetGroupPathToGroupIdMap();
    }
}
