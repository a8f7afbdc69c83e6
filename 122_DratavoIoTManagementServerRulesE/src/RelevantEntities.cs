/*
 * Accumulates the devices and device-type-to-group mappings a rule touches, merges sets from
 * several sources and answers membership queries over them. A null group list for a type is kept
 * as its own state. Merging never turns it back into a list, and group lookups skip it while type
 * lookups still count the type.
 */
using System.Text;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

public class RelevantEntities
{
    public HashSet<int> deviceIds = new();
    public Dictionary<int, List<int>> deviceTypeIdToGroupIds = new();

    /// <summary>
    /// A null list is ignored, and duplicate ids collapse in the set.
    /// </summary>
    public void AddDevices(List<int> deviceIds)
    {
        if (deviceIds == null)
        {
            return;
        }

        this.deviceIds.UnionWith(deviceIds);
    }

    /// <summary>
    /// Null is ignored, so callers can pass optional ids directly.
    /// </summary>
    public void AddDevices(int? deviceId)
    {
        if (deviceId == null)
        {
            return;
        }

        deviceIds.Add((int)deviceId);
    }

    /// <summary>
    /// Merges per type: a new type gets a copy of the incoming list, and if either side is null the
    /// entry becomes null. Otherwise the lists are joined without duplicates, so [1,2] plus [2,3]
    /// gives [1,2,3], while [1,2] plus null gives null.
    /// </summary>
    public void AddTypeGroups(Dictionary<int, List<int>> typeIdToGroupids)
    {
        if (typeIdToGroupids == null)
        {
            return;
        }

        foreach (var kvp in typeIdToGroupids)
        {
            var typeId = kvp.Key;
            var groupIds2 = kvp.Value;
            if (!deviceTypeIdToGroupIds.ContainsKey(typeId))
            {
                deviceTypeIdToGroupIds[typeId] = groupIds2?.ToList();
            }
            else if (groupIds2 == null || deviceTypeIdToGroupIds[typeId] == null)
            {
                deviceTypeIdToGroupIds[typeId] = null;
            }
            else
            {
                deviceTypeIdToGroupIds[typeId].AddRange(groupIds2);
                deviceTypeIdToGroupIds[typeId] = deviceTypeIdToGroupIds[typeId].Distinct().ToList();
            }
        }
    }

    /// <summary>
    /// Merges another instance's devices and type groups under the same rules as the add methods.
    /// </summary>
    public void AddOther(RelevantEntities other)
    {
        AddDevices(other.deviceIds.ToList());
        AddTypeGroups(other.deviceTypeIdToGroupIds);
    }

    public bool ContainsDevice(int deviceId)
    {
        if (deviceIds.Contains(deviceId))
        {
            return true;
        }

        return false;
    }

    public bool ContainsAnyDevice(IEnumerable<int> testDeviceIds)
    {
        if (deviceIds.ContainsAny(testDeviceIds))
        {
            return true;
        }

        return false;
    }

    public bool ContainsGroup(int groupId)
    {
        foreach (var typeGroup in deviceTypeIdToGroupIds)
        {
            var groups = typeGroup.Value;
            if (groups == null)
            {
                continue;
            }

            if (groups.Contains(groupId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns false for an empty sequence and stops at the first group found.
    /// </summary>
    public bool ContainsAnyGroup(IEnumerable<int> groupIds)
    {
        foreach (var groupId in groupIds)
        {
            if (ContainsGroup(groupId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tests only that the key is present, so a type mapped to a null group list still matches.
    /// </summary>
    public bool ContainsType(int typeId)
    {
        foreach (var typeGroup in deviceTypeIdToGroupIds)
        {
            if (typeGroup.Key == typeId)
            {
                return true;
            }
        }

        return false;
    }

    public bool ContainsAnyType(IEnumerable<int> typeIds)
    {
        foreach (var typeId in typeIds)
        {
            if (ContainsType(typeId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Counts as nothing specified when both collections are null or empty.
    /// </summary>
    public bool IsNothingSpecified()
    {
        if ((deviceIds == null || deviceIds.Count == 0) &&
            (deviceTypeIdToGroupIds == null || deviceTypeIdToGroupIds.Count == 0))
        {
            return true;
        }

        return false;
    }

    public override string ToString()
    {
        var s = new StringBuilder();

        if (deviceIds is { Count: > 0 })
        {
            s.Append($" devices [{string.Join(",", deviceIds)}]");
        }

        s.Append(TypeGroupsToString(deviceTypeIdToGroupIds));
        return s.ToString();
    }


    /// <summary>
    /// Renders each entry as type/groups with a leading space, using NullFriendlyToString for the
    /// list; a null or empty map gives an empty string.
    /// </summary>
    public static string TypeGroupsToString(Dictionary<int, List<int>> deviceTypeIdToGroupIds)
    {
        var s = new StringBuilder();
        if (deviceTypeIdToGroupIds is { Count: > 0 })
        {
            s.Append(" type/groups");
            foreach (var kvp in deviceTypeIdToGroupIds)
            {
                s.Append($" {kvp.Key}/{kvp.Value.NullFriendlyToString()}");
            }
        }

        return s.ToString();
    }
}
