/*
 * Collects the entities a rule or action targets as a set of device ids and a map from device type
 * id to group ids. The Add methods merge lists, single values or another instance into these two
 * stores, and the Contains methods answer membership queries against what was gathered. A null
 * group list under a type is a distinct state: merging keeps null once either side is null, group
 * checks skip such entries, and type checks still count the key. ToString renders both parts for
 * logs.
 */
using System.Text;

using Dratavo.Connect.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    public class RelevantEntities
    {
        /// <summary>
        /// A hash set, so adding the same device id twice keeps one entry.
        /// </summary>
        public HashSet<int> deviceIds = new();
        /// <summary>
        /// Null values are deliberate here: AddTypes stores null, and the dictionary merge turns an
        /// entry into null when either side is null.
        /// </summary>
        public Dictionary<int, List<int>> deviceTypeIdToGroupIds = new();

        public void AddDevices(List<int>? deviceIds)
        {
            if (deviceIds == null)
            {
                return;
            }

            // UnionWith drops ids already present, so repeated merges do not grow the set.
            this.deviceIds.UnionWith(deviceIds);
        }

        public void AddDevices(int? deviceId)
        {
            if (deviceId == null)
            {
                return;
            }

            deviceIds.Add(deviceId.Value);
        }

        public void AddTypeGroups(Dictionary<int, List<int>>? typeIdToGroupids)
        {
            if (typeIdToGroupids == null)
            {
                return;
            }

            foreach (var typeToGroup in typeIdToGroupids)
            {
                var typeId = typeToGroup.Key;
                var groupIds = typeToGroup.Value;

                if (!deviceTypeIdToGroupIds.ContainsKey(typeId))
                {
                    // A new type gets a ToList copy, so later AddRange calls do not change the
                    // caller's list; a null incoming list stays null.
                    deviceTypeIdToGroupIds[typeId] = groupIds?.ToList();
                }
                else if (groupIds == null || deviceTypeIdToGroupIds[typeId] == null)
                {
                    // nulls mean all_groups to be safe our result is always all group
                    deviceTypeIdToGroupIds[typeId] = null;
                }
                else
                {
                    // Both lists are concrete, so they are appended and then deduplicated, e.g.
                    // existing [1,2] merged with [2,3] leaves 1, 2 and 3 once each.
                    deviceTypeIdToGroupIds[typeId].AddRange(groupIds);
                    deviceTypeIdToGroupIds[typeId] = deviceTypeIdToGroupIds[typeId].Distinct().ToList(); // remove double double!
                }
            }
        }

        /// <summary>
        /// Unlike the dictionary overload, an unknown type starts with an empty list rather than
        /// null. Passing null groups for a new type therefore yields an empty list, and an existing
        /// null entry stays null with the groups ignored.
        /// </summary>
        public void AddTypeGroups(int? deviceTypeId, List<int>? groupIds)
        {
            if (deviceTypeId == null)
            {
                return;
            }

            if (!deviceTypeIdToGroupIds.ContainsKey(deviceTypeId.Value))
            {
                deviceTypeIdToGroupIds[deviceTypeId.Value] = new List<int>();
            }

            if (groupIds != null && deviceTypeIdToGroupIds[deviceTypeId.Value] != null)
            {
                foreach (var groupId in groupIds)
                {
                    // Uses a linear Contains check instead of Distinct to keep each group id once.
                    if (!deviceTypeIdToGroupIds[deviceTypeId.Value].Contains(groupId))
                    {
                        deviceTypeIdToGroupIds[deviceTypeId.Value].Add(groupId);
                    }
                }
            }
        }

        /// <summary>
        /// Only adds types that are missing, each with a null group list; existing entries and
        /// their groups are left untouched.
        /// </summary>
        public void AddTypes(List<int>? typeIds)
        {
            if (typeIds == null)
            {
                return;
            }

            foreach (var typeId in typeIds)
            {
                if (!deviceTypeIdToGroupIds.ContainsKey(typeId))
                {
                    deviceTypeIdToGroupIds[typeId] = null;
                }
            }
        }

        /// <summary>
        /// The other instance must not be null. Its type map goes through the dictionary overload,
        /// so the null-merging rules above apply.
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

        /// <summary>
        /// Scans every type; entries with a null group list never match a group id.
        /// </summary>
        public bool ContainsGroup(int groupId)
        {
            foreach (var types in deviceTypeIdToGroupIds)
            {
                var groups = types.Value;
                if (groups != null && groups.Contains(groupId))
                {
                    return true;
                }
            }

            return false;
        }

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
        /// Linear scan over the keys; a type counts even when its group list is null.
        /// </summary>
        public bool ContainsType(int typeId)
        {
            foreach (var types in deviceTypeIdToGroupIds)
            {
                if (types.Key == typeId)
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
        /// True only when both the device set and the type map are empty. A type with a null group
        /// list counts as specified.
        /// </summary>
        public bool IsNothingSpecified()
        {
            if (deviceIds == null || deviceIds.Count == 0)
            {
                if (deviceTypeIdToGroupIds == null || deviceTypeIdToGroupIds.Count == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public override string ToString()
        {
            var ret = new StringBuilder();

            if (deviceIds?.Count > 0)
            {
                ret.Append($" devices [{string.Join(",", deviceIds)}]");
            }

            ret.Append(TypeGroupsToString(deviceTypeIdToGroupIds));

            return ret.ToString();
        }

        /// <summary>
        /// Static, so any type/group map can be formatted; it prints " type/groups" followed by "
        /// key/groups" for each entry, or an empty string when the map is null or empty.
        /// </summary>
        public static string TypeGroupsToString(Dictionary<int, List<int>> deviceTypeIdToGroupIds)
        {
            var ret = new StringBuilder();

            if (deviceTypeIdToGroupIds?.Count > 0)
            {
                ret.Append(" type/groups");
                foreach (var kv in deviceTypeIdToGroupIds)
                {
                    ret.Append($" {kv.Key}/{kv.Value.NullFriendlyToString()}");
                }
            }

            return ret.ToString();
        }
    }
}
