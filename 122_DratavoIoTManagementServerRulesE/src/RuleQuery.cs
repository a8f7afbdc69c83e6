/*
 * Describes a rule search by devices, groups, types, rule ids and property ids, plus separate
 * filter lists and hierarchy flags. Callers fill the lists through the Add methods, which create
 * them on demand. GetAll tells whether no search criterion was given, and ToString summarizes only
 * the lists that are set.
 */
using System.Text;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

public class RuleQuery
{
    public List<int> deviceIds; // individual devices
    public bool expandDeviceTypeAndGroup;
    public List<int> groupIds;
    public bool searchRulesWithoutGroups = false;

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
    /// For devices, groups, types and rules only a null list counts as unset, so an empty list
    /// still makes this false; propertyIds must pass IsNullOrEmpty. The filter lists are not
    /// considered.
    /// </summary>
    public bool GetAll()
    {
        if (deviceIds == null && groupIds == null && typeIds == null && ruleIds == null && propertyIds.IsNullOrEmpty())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Calling with no arguments still creates an empty list, which makes GetAll return false;
    /// duplicate ids are kept.
    /// </summary>
    public void AddDeviceIds(params int[] deviceIds)
    {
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
    /// Prints each set list with its related flag, such as deviceIds with expandDeviceTypeAndGroup,
    /// and each part ends with a trailing space.
    /// </summary>
    public override string ToString()
    {
        var s = new StringBuilder();
        if (ruleIds != null)
        {
            s.Append($"ruleIds:{ruleIds.NullFriendlyToString()} ");
        }

        if (deviceIds != null)
        {
            s.Append($"deviceids:{deviceIds.NullFriendlyToString()} expand:{expandDeviceTypeAndGroup} ");
        }

        if (groupIds != null)
        {
            s.Append($"groupIds:{groupIds.NullFriendlyToString()} search up: {searchUpGroupHierarchy} ");
        }

        if (typeIds != null)
        {
            s.Append($"typeIds:{typeIds.NullFriendlyToString()} hierarchy:{searchUpTypeHierarchy} ");
        }

        if (filterRuleIds != null)
        {
            s.Append($"filtered ruleIds:{filterRuleIds.NullFriendlyToString()} ");
        }

        if (filterDeviceIds != null)
        {
            s.Append($"filtered deviceIds:{filterDeviceIds.NullFriendlyToString()} ");
        }

        if (filterGroupIds != null)
        {
            s.Append($"filtered groupIds:{filterGroupIds.NullFriendlyToString()} ");
        }

        if (filterTypeIds != null)
        {
            s.Append($"filtered typeIds:{filterTypeIds.NullFriendlyToString()} ");
        }

        return s.ToString();
    }
}
