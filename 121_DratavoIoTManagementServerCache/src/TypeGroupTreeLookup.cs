/*
 * Decides whether devices, device types and groups match the type and group sets that conditions
 * and actions reference. It keeps two hierarchies, loaded from lists of id and optional parent
 * pairs. Rule-level queries try the condition map first, then the action map, and return the first
 * hit. Matching falls back from plain id equality to ancestry checks in ParentTypeCheck and
 * ParentGroupCheck. Device type and group membership come from the ICacheManager passed in on each
 * call. The remaining public methods are locked wrappers for maintaining and walking the group
 * tree.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.ManagementServer.Cache
{
    public class TypeGroupTreeLookup
    {
        /// <summary>
        /// Each tree doubles as its own lock object, and every access in this class takes the
        /// matching lock, so work on groups does not wait on work on types.
        /// </summary>
        Tree groupTree = new Tree();
        Tree typesTree = new Tree();

        public void SetGroups(List<(int, int?)> allGroups)
        {
            lock (groupTree)
            {
                // Load runs under the group lock, so no locked reader here can observe a partly
                // loaded tree.
                groupTree.Load(allGroups);
            }
        }

        public void SetTypes(List<(int, int?)> allTypes)
        {
            lock (typesTree)
            {
                typesTree.Load(allTypes);
            }
        }

        public bool TestDevice(int deviceId,
            HashSet<int> conditionDeviceIds,
            Dictionary<int, List<int>>? conditionDeviceTypeIdToGroupIds,
            HashSet<int> actionDeviceIds,
            Dictionary<int, List<int>>? actionDeviceTypeIdToGroupIds,
            ICacheManager cacheManager,
            out int? outTypeId,
            out int? outGroupId)
        {
            // The condition side is tried before the action side, so when a device matches both,
            // the reported type and group come from the conditions.
            if (this.TestDevice(deviceId, conditionDeviceIds, conditionDeviceTypeIdToGroupIds, cacheManager, out var firstTypeId, out var firstGroupId))
            {
                outTypeId = firstTypeId;
                outGroupId = firstGroupId;
                return true;
            }
            if (this.TestDevice(deviceId, actionDeviceIds, actionDeviceTypeIdToGroupIds, cacheManager, out var secondTypeId, out var secondGroupId))
            {
                outTypeId = secondTypeId;
                outGroupId = secondGroupId;
                return true;
            }
            outTypeId = null;
            outGroupId = null;
            return false;
        }

        /// <summary>
        /// An explicit id hit returns true with both outputs null. Otherwise the device's type is
        /// read once, and each entry is tried in dictionary order: the type must equal the entry
        /// key or sit below it in the type tree, and a listed group must also fit. Example: device
        /// 7 of type 3 with map {3: []} gives true, outTypeId 3 and outGroupId null.
        /// </summary>
        public bool TestDevice(int deviceId, 
            HashSet<int> deviceIds, 
            Dictionary<int, List<int>>? deviceTypeIdToGroupIds,
            ICacheManager cacheManager,
            out int? outTypeId, 
            out int? outGroupId)
        {
            outTypeId = null;
            outGroupId = null;

            if(deviceIds.Contains(deviceId))
            {
                return true;
            }
            if(deviceTypeIdToGroupIds == null)
            {
                return false;
            }

            var deviceTypeId = cacheManager.GetCacheManagerDevice().GetDeviceTypeId(deviceId);
            foreach (var kvp in deviceTypeIdToGroupIds)
            {
                var conditionTypeId = kvp.Key;
                var groupIds = kvp.Value;

                if (ParentTypeCheck(conditionTypeId, deviceTypeId) != null)
                {
                    outTypeId = conditionTypeId;
                    // An entry with no group list matches any device of that type and leaves
                    // outGroupId null.
                    if (groupIds == null || groupIds.Count == 0)
                    {
                        return true;
                    }
                    // Group membership is fetched only after a type has matched, and once more for
                    // each later entry that matches.
                    var deviceInGroups = cacheManager.GetCacheManagerDeviceGroup().GetAllGroupIdsForDevice(deviceId).ToList();
                    // The entry's groups serve as parents and the device's own groups as kids, so
                    // the group tree decides whether a device group lies under a listed one.
                    var filteredGroupId = ParentGroupCheck(groupIds, deviceInGroups);
                    if (filteredGroupId != null)
                    {
                        outGroupId = filteredGroupId;
                        return true;
                    }
                }
            }
            
            // A type match whose group test failed may have set outTypeId, so it is cleared before
            // reporting no match.
            outTypeId = null;
            return false;
        }

        /// <summary>Tests if any of searchGroupIds matches the groups used by conditions or actions</summary>
        /// <param name="searchGroupIds">Group ids to search for</param>
        /// <param name="conditionDeviceTypeIdToGroupIds">Condition device type ids mapped to their group ids</param>
        /// <param name="actionDeviceTypeIdToGroupIds">Action device type ids mapped to their group ids</param>
        /// <param name="searchUpHierarchy">Null means an exact match; otherwise the group tree is searched</param>
        /// <returns>the matching group id, or null if there is no match</returns>
        public int? TestGroups(
            List<int> searchGroupIds, 
            Dictionary<int, List<int>>? conditionDeviceTypeIdToGroupIds,
            Dictionary<int, List<int>>? actionDeviceTypeIdToGroupIds,
            bool? searchUpHierarchy)
        {
            var conditionGroupId = this.TestGroups(searchGroupIds, conditionDeviceTypeIdToGroupIds, searchUpHierarchy);
            if(conditionGroupId.HasValue)
            {
                return conditionGroupId;
            }

            var actionGroupId = this.TestGroups(searchGroupIds, actionDeviceTypeIdToGroupIds, searchUpHierarchy);
            if(actionGroupId.HasValue)
            {
                return actionGroupId;
            }

            return null;
        }

        public bool HasAnyGroups(Dictionary<int, List<int>>? conditionDeviceTypeIdToGroupIds)
        {
            // With a null map the lifted comparison null > 0 is false. Any entry counts, even one
            // whose group list is empty or null.
            return (conditionDeviceTypeIdToGroupIds?.Count > 0);
        }

        /// <summary>
        /// Returns the first hit across entries in dictionary order and skips entries whose list is
        /// null. The hierarchy flag and the exclusions pass through unchanged.
        /// </summary>
        private int? TestGroups(
            ICollection<int> searchGroupIds, 
            Dictionary<int, List<int>>? deviceTypeIdToGroupIds,
            bool? searchUpHierarchy,
            HashSet<int>? excludeGroupIds = null)
        {
            if(deviceTypeIdToGroupIds == null)
            {
                return null;
            }
            foreach(var kvp in deviceTypeIdToGroupIds)
            {
                if(kvp.Value != null)
                {
                    var groupCheck = this.TestGroups(searchGroupIds, kvp.Value, excludeGroupIds, searchUpHierarchy);
                    if (groupCheck.HasValue)
                    {
                        return groupCheck.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// searchUpHierarchy selects the mode. With null, the result is the first include group
        /// that is not excluded and appears in searchGroupIds. With true, include groups act as
        /// parents of the search groups, and with false the roles swap. In the tree modes the
        /// exclusions filter only the kid side.
        /// </summary>
        public int? TestGroups(
            ICollection<int> searchGroupIds, 
            ICollection<int> includeGroupIds, 
            HashSet<int>? excludeGroupIds = null,
            bool? searchUpHierarchy = null)
        {
            int? matchGroupId = null;

            if(includeGroupIds is null)
                return matchGroupId;

            // exact match
            if(searchUpHierarchy is null)
            {
                foreach (var testGroup in includeGroupIds)
                {
                    // In exact mode the exclusions filter the include groups: include {4,5},
                    // exclude {4} and search {4,5} returns 5.
                    if(excludeGroupIds is null || excludeGroupIds?.Contains(testGroup) == false)
                    {
                        if(searchGroupIds.Contains(testGroup))
                        {
                            matchGroupId = testGroup;
                            break;
                        }
                    }
                }
            }
            else if(searchUpHierarchy == true)
            {
                // search up
                var parentId = ParentGroupCheck(includeGroupIds, searchGroupIds, excludeGroupIds);
                if(parentId.HasValue)
                {
                    return parentId;
                }
            }
            else
            {
                // search down
                var parentId = ParentGroupCheck(searchGroupIds, includeGroupIds, excludeGroupIds);
                if(parentId.HasValue)
                {
                    return parentId;
                }
            }

            return matchGroupId;
        }

        /// <summary>Tests if any of searchTypeIds matches the device types used by conditions or actions</summary>
        /// <param name="searchTypeIds">Type ids to search for</param>
        /// <param name="conditionDeviceTypeIdToGroupIds">Condition device type ids mapped to their group ids</param>
        /// <param name="actionDeviceTypeIdToGroupIds">Action device type ids mapped to their group ids</param>
        /// <param name="searchUpHierarchy">Null means an exact <see cref="int"/> match;
        /// True means walk up from each search type looking for the device type;
        /// False means walk up from each device type looking for the search type</param>
        /// <returns>true if any device type matches</returns>
        public bool TestTypes(
            List<int> searchTypeIds, 
            Dictionary<int, List<int>>? conditionDeviceTypeIdToGroupIds,
            Dictionary<int, List<int>>? actionDeviceTypeIdToGroupIds,
            bool? searchUpHierarchy)
        {
            // Only the type keys are compared and the group lists are ignored. The keys are copied
            // into new lists, and || stops at the first side that matches.
            return (conditionDeviceTypeIdToGroupIds != null && TestTypes(searchTypeIds, new List<int>(conditionDeviceTypeIdToGroupIds.Keys), searchUpHierarchy)) 
                || (actionDeviceTypeIdToGroupIds != null && TestTypes(searchTypeIds, new List<int>(actionDeviceTypeIdToGroupIds.Keys), searchUpHierarchy));
        }

        public bool TestTypes(
            List<int> searchTypeIds, 
            List<int>? deviceTypeIds, 
            bool? searchUpHierarchy)
        {
            // Every device type is paired with every search type, and the method returns on the
            // first pair that matches in the selected mode.
            foreach (var deviceTypeId in deviceTypeIds)
            {
                foreach (var searchTypeId in searchTypeIds)
                {
                    if (!searchUpHierarchy.HasValue)
                    {
                        if (deviceTypeId == searchTypeId)
                            return true;
                    }
                    else
                    {
                        if (searchUpHierarchy.Value)
                        {
                            // checking if device is parent of search
                            var parentId = this.ParentTypeCheck(deviceTypeId, searchTypeId);
                            if (parentId.HasValue)
                                return true;
                        }
                        else
                        {
                            // checking if search is parent of device
                            var parentId = this.ParentTypeCheck(searchTypeId, deviceTypeId);
                            if (parentId.HasValue)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a parent that equals a kid, or that the group tree links to one. A cheap
        /// equality pass runs first without the lock, and the tree is consulted only if that pass
        /// finds nothing. Example: parents {10} and kids {10,12} return 10 from the equality pass.
        /// </summary>
        private int? ParentGroupCheck(
            ICollection<int> parents,
            ICollection<int> kids,
            HashSet<int>? excludeIds = null)
        {
            foreach (var parent in parents)
            {
                foreach (var kid in kids)
                {
                    if(excludeIds is null || !excludeIds.Contains(kid))
                    {
                        if (parent == kid) 
                            return parent;
                    }
                }
            }

            // Excluded kids are dropped before the tree lookup, so an excluded group cannot match
            // through the tree either, mirroring the equality pass.
            if(excludeIds is not null)
                kids = kids.Except(excludeIds).ToList();

            lock(groupTree)
            {
                return groupTree.FindParentMatchingChild(kids, parents);
            }
        }

        // Returns parent if kid is parent itself or one of its descendants
        private int? ParentTypeCheck(
            int parent, 
            int kid)
        {
            // Equal ids match at once without touching the tree or its lock.
            if (parent == kid)
                return parent;

            lock (typesTree)
            {
                return typesTree.FindParentMatchingChild(kid, parent);
            }
        }

        public HashSet<int> GetChildDeviceTypeIdsIncludeSelf(int parent)
        {
            lock (typesTree)
            {
                return typesTree.FindChildren(parent, false);
            }
        }

        public HashSet<int> GetAllSubGroupsIncludeSelf(IEnumerable<int> groupIds)
        {
            lock (groupTree)
            {
                // ToHashSet runs inside the lock, so the lazy SelectMany is fully enumerated
                // before the lock is released. The set also collapses ids shared by overlapping
                // subtrees.
                return groupIds.SelectMany(id => groupTree.FindChildren(id, false)).ToHashSet();
            }
        }

        public HashSet<int> GetAllSubGroups(IEnumerable<int> groupIds)
        {
            lock (groupTree)
            {
                // Re-entering the lock through GetAllSubGroupsIncludeSelf is allowed because C#
                // locks are reentrant on the same thread. ExceptWith then removes every input id,
                // even one that is a subgroup of another input.
                var children = GetAllSubGroupsIncludeSelf(groupIds);
                children.ExceptWith(groupIds);
                return children;
            }
        }

        public List<int> GetAllParentGroupsIncludeSelf(int id)
        {
            lock (groupTree)
            {
                return groupTree.GetAllParentsIncludeSelf(id);
            }
        }

        public string DumpGroupsToParents()
        {
            lock (groupTree)
            {
                return groupTree.Dump();
            }
        }

        public string DumpTypesToParents()
        {
            lock (typesTree)
            {
                return typesTree.Dump();
            }
        }

        public void UpdateGroupTree(int groupId, int? parentId)
        {
            lock (groupTree)
            {
                // Changes go through the group lock, so a concurrent locked lookup sees the tree
                // either before or after the update.
                groupTree.UpdateNode(groupId, parentId);
            }
        }

        public HashSet<int> RemoveGroupAndPromoteChildren(int groupId)
        {
            lock (groupTree)
            {
                return groupTree.RemoveNodeAndPromoteChildren(groupId);
            }
        }

        public HashSet<int> RemoveGroupTree(int groupId)
        {
            lock (groupTree)
            {
                return groupTree.RemoveSubTree(groupId);
            }
        }

        public HashSet<int> GetAllGroupRoots()
        {
            lock (groupTree)
            {
                return groupTree.GetAllRootIds();
            }
        }

        public bool TryGetRootIdOfGroup(int groupId, out int rootId)
        {
            lock (groupTree)
            {
                // rootId is assigned while the lock is held, and the returned bool tells whether
                // the tree found the group.
                return groupTree.TryGetRootId(groupId, out rootId);
            }
        }

        public HashSet<int> GetGroupDirectChilren(int groupId)
        {
            lock (groupTree)
            {
                return groupTree.GetDirectChildren(groupId);
            }
        }

        public IEnumerable<(int, int?)> WalkGroupTreeBfs(int startingNode)
        {
            lock (groupTree)
            {
                return groupTree.WalkBfs(startingNode);
            }
        }
    }
}
