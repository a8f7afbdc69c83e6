/*
 * Answers device-membership and hierarchy questions against two trees, one of groups and one of
 * device types, each loaded from (id, parentId) pairs. Each tree instance is also its own lock, so
 * work on one tree does not block the other. TestDevice matches a device first by id, then by type
 * and, where groups are listed for that type, by its groups fetched through the cache manager. In
 * group and type tests, a null searchUpHierarchy means exact id equality, while true or false
 * picks which side is treated as the parent in a tree lookup.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Cache;

public class TypeGroupTreeLookup
{
    /// <summary>
    /// These fields are never reassigned in this class, so each lock always targets the same tree.
    /// </summary>
    private Tree groupTree = new();
    private Tree typesTree = new();

    public void SetGroups(List<(int GroupId, int? ParentGroupId)> allGroups)
    {
        lock (groupTree)
        {
            groupTree.Load(allGroups);
        }
    }

    public void SetTypes(List<(int GroupId, int? ParentGroupId)> allTypes)
    {
        lock (typesTree)
        {
            typesTree.Load(allTypes);
        }
    }

    /// <summary>
    /// Returns at the first match. outTypeId is the matching type key, and outGroupId is set only
    /// when a group check decided the match. Example: a device of type 12 that is not listed in
    /// deviceIds, with map {12:[]}, returns true with outTypeId 12 and outGroupId null.
    /// </summary>
    public bool TestDevice(int deviceId, HashSet<int> deviceIds, Dictionary<int, List<int>> deviceTypeIdToGroupIds,
        ICacheManager cacheManager, out int? outTypeId, out int? outGroupId)
    {
        outTypeId = null;
        outGroupId = null;

        // A direct id match wins and leaves both outputs null; deviceIds must not be null.
        if (deviceIds.Contains(deviceId))
        {
            return true;
        }

        if (deviceTypeIdToGroupIds == null)
        {
            return false;
        }

        var deviceTypeId = cacheManager.GetCacheManagerDevice().GetDeviceTypeId(deviceId);
        foreach (var typeIdToGroupIds in deviceTypeIdToGroupIds)
        {
            var groupTypeId = typeIdToGroupIds.Key;
            var groupGroupsIds = typeIdToGroupIds.Value;
            if (ParentTypeCheck(groupTypeId, deviceTypeId).HasValue)
            {
                outTypeId = groupTypeId;
                // A null or empty group list means any device of a matching type qualifies.
                if (groupGroupsIds is null || groupGroupsIds.Count == 0)
                {
                    return true;
                }

                // The device's groups are fetched only after a type matches and lists groups, and
                // they are fetched again for each such type.
                var groupsOfDevice = cacheManager.GetCacheManagerDeviceGroup().GetAllGroupIdsForDevice(deviceId).ToList();
                var parentGroupId = ParentGroupCheck(groupGroupsIds, groupsOfDevice);
                if (parentGroupId.HasValue)
                {
                    outGroupId = parentGroupId;
                    return true;
                }
            }
        }

        // Clears the type that may have been set by a type match whose group check failed.
        outTypeId = null;
        return false;
    }

    public int? TestGroups(List<int> searchGroupIds, Dictionary<int, List<int>> deviceTypeIdToGroupIds, bool? searchUpHierarchy)
    {
        var groupId = TestGroupsInternal(searchGroupIds, deviceTypeIdToGroupIds, searchUpHierarchy);
        if (groupId.HasValue)
        {
            return groupId;
        }

        return null;
    }

    /// <summary>
    /// Counts only map entries and does not look at whether their group lists are empty.
    /// </summary>
    public bool HasAnyGroups(Dictionary<int, List<int>> conditionDeviceTypeIdToGroupIds)
    {
        return conditionDeviceTypeIdToGroupIds.Count > 0;
    }

    /// <summary>
    /// Type keys are ignored. Dictionary enumeration order decides which group is returned when
    /// several match.
    /// </summary>
    private int? TestGroupsInternal(ICollection<int> searchGroupIds, Dictionary<int, List<int>> deviceTypeIdToGroupIds, bool? searchUpHierarchy, HashSet<int> excludeGroupIds = null)
    {
        foreach (var typeIdToGroupIds in deviceTypeIdToGroupIds)
        {
            var groupGroupsIds = typeIdToGroupIds.Value;
            if (groupGroupsIds is not null)
            {
                var groupId = TestGroups(searchGroupIds, groupGroupsIds, excludeGroupIds, searchUpHierarchy);
                if (groupId.HasValue)
                {
                    return groupId;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A null flag returns the first include id that is not excluded and is present in
    /// searchGroupIds. For example, include [3,5], search {3,5} and exclude {3} return 5. With
    /// true, include ids are the parents; with false, search ids are. Exclusions apply only to the
    /// child side.
    /// </summary>
    public int? TestGroups(ICollection<int> searchGroupIds, ICollection<int> includeGroupIds, HashSet<int> excludeGroupIds = null,
        bool? searchUpHierarchy = null)
    {
        if (includeGroupIds == null)
        {
            return null;
        }
        if (searchUpHierarchy is null)
        {
            foreach (var groupId in includeGroupIds)
            {
                if (excludeGroupIds is not null && excludeGroupIds.Contains(groupId))
                {
                    continue;
                }
                if (searchGroupIds.Contains(groupId))
                {
                    return groupId;
                }
            }
        }
        else
        {
            if (searchUpHierarchy.Value)
            {
                var foundGroupId = ParentGroupCheck(includeGroupIds, searchGroupIds, excludeGroupIds);
                if (foundGroupId.HasValue)
                {
                    return foundGroupId;
                }
            }
            else
            {
                var foundGroupId = ParentGroupCheck(searchGroupIds, includeGroupIds, excludeGroupIds);
                if (foundGroupId.HasValue)
                {
                    return foundGroupId;
                }
            }
        }
        
        return null;
    }

    /// <summary>
    /// Only the map's type keys are used; the group lists are ignored.
    /// </summary>
    public bool TestTypes(List<int> searchTypeIds, Dictionary<int, List<int>> deviceTypeIdToGroupIds, bool? searchUpHierarchy)
    {
        return TestTypes(searchTypeIds, new List<int>(deviceTypeIdToGroupIds.Keys), searchUpHierarchy);
    }

    /// <summary>
    /// Returns true for the first matching pair. Empty lists give false.
    /// </summary>
    public bool TestTypes(List<int> searchTypeIds, List<int> deviceTypeIds, bool? searchUpHierarchy)
    {
        foreach (var deviceTypeId in deviceTypeIds)
        {
            foreach (var groupTypeId in searchTypeIds)
            {
                if (!searchUpHierarchy.HasValue)
                {
                    // if device type equals to the conditions type, return true
                    if (deviceTypeId == groupTypeId)
                    {
                        return true;
                    }
                }
                else if (searchUpHierarchy.Value)
                {
                    // if device type is above the condition type, return true
                    if (ParentTypeCheck(deviceTypeId, groupTypeId).HasValue)
                    {
                        return true;
                    }
                }
                else
                {
                    // if device type is below the condition type, return true
                    if (ParentTypeCheck(groupTypeId, deviceTypeId).HasValue)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// An equality scan over all pairs runs first and skips excluded kids. Only if it finds nothing
    /// does the tree lookup run, with the excluded kids removed. The result is always a parent id,
    /// or null.
    /// </summary>
    private int? ParentGroupCheck(ICollection<int> parents, ICollection<int> kids, HashSet<int> excludeIds = null)
    {
        foreach (var parentId in parents)
        {
            foreach (var kidId in kids)
            {
                if (excludeIds is not null && excludeIds.Contains(kidId))
                {
                    continue;
                }
                if (parentId == kidId)
                {
                    return parentId;
                }
            }
        }

        ICollection<int> subTreeLookup; 
        if (excludeIds is not null)
        {
            // Except also removes duplicate kids before the tree lookup.
            subTreeLookup = kids.Except(excludeIds).ToList();
        }
        else
        {
            subTreeLookup = kids;
        }

        lock (groupTree) 
        {
            return groupTree.FindParentMatchingChild(subTreeLookup, parents);
        }
    }

    private int? ParentTypeCheck(int parent, int kid)
    {
        // Equal ids match at once without taking the tree lock.
        if (parent == kid)
        {
            return parent;
        }
        lock (typesTree)
        {
            return typesTree.FindParentMatchingChild(kid, parent);
        }
    }
    
    public HashSet<int> GetChildDeviceTypeIdsIncludeSelf(int parent)
    {
        lock (typesTree)
        {
            return typesTree.FindChildren(parent);
        }
    }

    /// <summary>
    /// Returns a new set, so overlapping subtrees of several inputs appear once.
    /// </summary>
    public HashSet<int> GetAllSubGroupsIncludeSelf(IEnumerable<int> groupIds)
    {
        lock (groupTree)
        {
            return groupIds.SelectMany(id => groupTree.FindChildren(id)).ToHashSet();
        }
    }

    /// <summary>
    /// Monitor locks are re-entrant, so the nested call can take the same lock. Holding it across
    /// both steps keeps the tree unchanged between collecting and subtracting. groupIds is
    /// enumerated twice.
    /// </summary>
    public HashSet<int> GetAllSubGroups(IEnumerable<int> groupIds)
    {
        lock (groupTree)
        {
            var result = GetAllSubGroupsIncludeSelf(groupIds);
            result.ExceptWith(groupIds);
            return result;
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

    /// <summary>
    /// Edits are made under the group tree lock, so concurrent readers see the tree either before
    /// or after the change.
    /// </summary>
    public void UpdateGroupTree(int groupId, int? parentId)
    {
        lock (groupTree)
        {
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

    /// <summary>
    /// The lock covers only the call itself; enumerating the returned sequence later happens
    /// outside the lock.
    /// </summary>
    public IEnumerable<(int GroupId, int? ParentGroupId)> WalkGroupTreeBfs(int startingNode)
    {
        lock (groupTree)
        {
            return groupTree.WalkBfs(startingNode);
        }
    }
}
