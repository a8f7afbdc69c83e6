/*
 * Describes a global "add device to group" action and reads its answers back out of the inputs.
 * CreateAction declares three inputs: an optional list of source group IDs, an optional
 * remove-from-all flag and a required target group ID. The Retrieve methods parse the submitted
 * values by the same key constants. The string-dictionary overloads first convert through
 * ActionExtensions.ToActionInputDictionary and then reuse the typed parsing, so both input shapes
 * follow the same rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.Data;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders;

public static class AddDeviceToGroupActionBuilder
{
    /// <summary>
    /// The key constants double as dictionary keys and input Ids, so CreateAction and the Retrieve
    /// methods must keep using the same constant for a given input.
    /// </summary>
    public const string ID = "Global_AddDeviceToGroup";
    public const string Name = "Add Device to Group";
    public const string GroupId = "GroupID";
    public const string GroupIdName = "Target Group";
    public const string SourceGroupsIds = "SourceGroupsIDs";
    public const string SourceGroupsName = "Source Groups";
    public const string RemoveFromAllExistingAndFutureGroups = "RemoveFromAllExistingAndFutureGroups";
    public const string RemoveFromExistingGroupsName = "Remove from all groups";

    /// <summary>
    /// The action is marked abstract. The source-group list defaults to an empty list. The remove
    /// flag has no default. The target group defaults to a single empty string and is limited to
    /// 100 characters.
    /// </summary>
    public static Action CreateAction() => new()
    {
        Id = ID,
        IsActionAbstract = true,
        Name = Name,
        Inputs = new Dictionary<string, ActionInput>
        {
            {
                SourceGroupsIds, new ActionInput
                {
                    Id = SourceGroupsIds,
                    Name = SourceGroupsName,
                    Optional = true,
                    Type = new ActionInputType
                    {
                        DefaultValue = [],
                        IsList = true,
                        Type = Common.Definitions.DataTypes.PropertyType.Text
                    }
                }
            },
            {
                RemoveFromAllExistingAndFutureGroups, new ActionInput
                {
                    Id = RemoveFromAllExistingAndFutureGroups,
                    Name = RemoveFromExistingGroupsName,
                    Optional = true,
                    Type = new ActionInputType
                    {
                        IsList = false,
                        Type = Common.Definitions.DataTypes.PropertyType.Boolean
                    }
                }
            },
            {
                GroupId, new ActionInput
                {
                    Id = GroupId,
                    Name = GroupIdName,
                    Optional = false,
                    Type = new ActionInputType
                    {
                        DefaultValue = [string.Empty],
                        IsList = false,
                        Type = Common.Definitions.DataTypes.PropertyType.Text,
                        MaxStringLength = 100
                    }
                }
            }
        }
    };

    /// <summary>
    /// Yields true only when the input exists and its first value parses as a boolean true.
    /// bool.TryParse ignores case, so "True" and "true" both count. A missing key, null values or
    /// text such as "yes" all give false.
    /// </summary>
    public static bool RetrieveRemoveFromAllGroupsFromAction(Dictionary<string, ActionInput> actionInputs)
    {
        if (!actionInputs.TryGetValue(RemoveFromAllExistingAndFutureGroups,
                out var removeFromAllExistingAndFutureGroups))
            return false;

        var str = removeFromAllExistingAndFutureGroups?.Values?.Value?.FirstOrDefault();
        return bool.TryParse(str, out var removeFromAllGroups) && removeFromAllGroups;
    }

    /// <summary>
    /// Source groups arrive as one comma-separated string in the first value, not as separate list
    /// entries. For example, "3,7" gives [3, 7].
    /// </summary>
    public static int[] RetrieveSourceGroupIdsFromAction(Dictionary<string, ActionInput> actionInputs)
    {
        if (!actionInputs.ContainsKey(SourceGroupsIds))
            return [];

        var commaSeparatedList =
            actionInputs[SourceGroupsIds].Values?.Value?.FirstOrDefault();
        // A missing, null, empty or whitespace-only value means no source groups rather than an
        // error.
        if (string.IsNullOrWhiteSpace(commaSeparatedList))
            return [];

        var sourceGroupIds = new List<int>();
        foreach (var sourceGroupId in commaSeparatedList.Split(','))
        {
            // Parsing is all-or-nothing: "3,x,7" returns an empty array instead of [3, 7]. An
            // empty segment, as in "3,,7", also fails. Spaces around a number, as in "3, 7", still
            // parse.
            if (!int.TryParse(sourceGroupId, out var sourceGroupIdAsInt))
                return [];

            sourceGroupIds.Add(sourceGroupIdAsInt);
        }

        return [.. sourceGroupIds];
    }

    public static int[] RetrieveSourceGroupIdsFromAction(IReadOnlyDictionary<string, string> actionInputStrings)
    {
        var actionInputs = ActionExtensions.ToActionInputDictionary(
            actionInputStrings);
        return RetrieveSourceGroupIdsFromAction(actionInputs);
    }

    /// <summary>
    /// A missing key or a non-numeric value gives null. Only the first value is read, and it is
    /// indexed directly, so Values and a first element must be present when the key exists.
    /// </summary>
    public static int? RetrieveTargetGroupIdFromAction(Dictionary<string, ActionInput> actionInputs)
    {
        if (!actionInputs.ContainsKey(GroupId))
            return null;

        return int.TryParse(
            actionInputs[GroupId].Values.Value[0],
            out var targetGroupId)
            ? targetGroupId
            : null;
    }

    public static int? RetrieveTargetGroupIdFromAction(IReadOnlyDictionary<string, string> actionInputStrings)
    {
        var actionInputs = ActionExtensions.ToActionInputDictionary(
            actionInputStrings);
        return RetrieveTargetGroupIdFromAction(actionInputs);
    }

    /// <summary>
    /// Converts the string inputs once and passes the typed dictionary to both parsers. The target
    /// group comes after the source groups.
    /// </summary>
    public static int[] RetrieveAllGroupsIdsFromActionInputs(
        IReadOnlyDictionary<string, string> actionInputStrings)
    {
        var actionInputs = ActionExtensions.ToActionInputDictionary(
            actionInputStrings);
        var sourceGroupIds = RetrieveSourceGroupIdsFromAction(actionInputs);
        var targetGroupId = RetrieveTargetGroupIdFromAction(actionInputs);
        // With no parsable target, only the source IDs are returned, which may be empty.
        if (targetGroupId == null)
            return sourceGroupIds;

        // Duplicates are not removed. Sources "3,7" with target "7" give [3, 7, 7].
        var groupIds = sourceGroupIds.ToList();
        groupIds.Add(targetGroupId.Value);

        return groupIds.ToArray();
    }
}
