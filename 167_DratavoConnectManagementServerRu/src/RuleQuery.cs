/*
 * Describes a search over rules: devices, groups, types, rules and properties to look for, flags
 * for expanding devices and searching group and type hierarchies upward, and separate filter
 * lists. The Add methods create each list lazily, so a null list means that criterion was not
 * given. GetAll relies on this to detect an unrestricted query, and ToString prints only the
 * criteria that are set.
 */
using System.Text;

using Dratavo.Connect.Common.Extensions;

using Dratavo.Connect.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    public class RuleQuery
    {
        public List<int> deviceIds;
        public bool expandDeviceTypeAndGroup;
        public List<int> groupIds;
        public bool searchRulesWithoutGroups;
        /// <summary>
        /// Nullable, so it carries three states; a null prints as empty text in ToString.
        /// </summary>
        public bool? searchUpGroupHierarchy;
        public List<int> typeIds;
        public bool? searchUpTypeHierarchy;
        public List<int> ruleIds;
        public List<string> propertyIds;

        public List<int> filterDeviceIds;
        public List<int> filterGroupIds;
        public List<int> filterTypeIds;
        public List<int> filterRuleIds;

        /// <summary>
        /// True only when the device, group, type and rule lists are all null and the property list
        /// is null or empty. Calling AddDeviceIds() with no arguments leaves an empty but non-null
        /// list and makes this false.
        /// </summary>
        public bool GetAll()
        {
            if (deviceIds == null &&
                groupIds == null &&
                typeIds == null &&
                ruleIds == null &&
                propertyIds.IsNullOrEmpty())
            {
                return true;
            }

            return false;
        }

        public void AddDeviceIds(params int[] deviceIds)
        {
            // The list is created on the first call; later calls append, and duplicates are kept.
            this.deviceIds ??= new List<int>();
            this.deviceIds.AddRange(deviceIds);
        }

        public void AddGroupId(int groupId)
        {
            groupIds ??= new List<int>();
            groupIds.Add(groupId);
        }

        public void AddTypeIds(params int[] typeIds)
        {
            this.typeIds ??= new List<int>();
            this.typeIds.AddRange(typeIds);
        }

        public void AddRuleId(int ruleId)
        {
            ruleIds ??= new List<int>();
            ruleIds.Add(ruleId);
        }

        /// <summary>
        /// Each set criterion adds a "label:values " part ending in a space, e.g. "ruleIds:...
        /// deviceids:... expand:False ".
        /// </summary>
        public override string ToString()
        {
            var ret = new StringBuilder();
            if (ruleIds != null)
            {
                ret.Append($"ruleIds:{ruleIds.NullFriendlyToString()} ");
            }

            if (deviceIds != null)
            {
                ret.Append($"deviceids:{deviceIds.NullFriendlyToString()} expand:{expandDeviceTypeAndGroup} ");
            }

            if (groupIds != null)
            {
                ret.Append($"groupIds:{groupIds.NullFriendlyToString()} search up: {searchUpGroupHierarchy} ");
            }

            if (typeIds != null)
            {
                ret.Append($"typeIds:{typeIds.NullFriendlyToString()} hierarchy:{searchUpTypeHierarchy} ");
            }

            if (filterRuleIds != null)
            {
                ret.Append($"filtered ruleIds:{filterRuleIds.NullFriendlyToString()} ");
            }

            if (filterDeviceIds != null)
            {
                ret.Append($"filtered deviceIds:{filterDeviceIds.NullFriendlyToString()} ");
            }

            if (filterGroupIds != null)
            {
                ret.Append($"filtered groupIds:{filterGroupIds.NullFriendlyToString()} ");
            }

            if (filterTypeIds != null)
            {
                ret.Append($"filtered typeIds:{filterTypeIds.NullFriendlyToString()} ");
            }

            return ret.ToString();
        }
    }
}
