using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

/// <summary>
/// Builds the definition of the add-device-to-group action and reads its typed inputs back from
/// either an input dictionary or a string map.
/// </summary>
public static class AddDeviceToGroupActionBuilder
{
    /// <summary>
    /// The action id
    /// </summary>
    public const string ID = "Global_AddDeviceToGroup";

    /// <summary>
    /// The action name
    /// </summary>
    public const string Name = "Add Device to Group";

    /// <summary>
    /// The Target group id input key
    /// </summary>
    public const string GroupId = "GroupID";
    /// <summary>
    /// The Target group id input name
    /// </summary>
    public const string GroupIdName = "Target Group";

    /// <summary>
    /// The Source group id input key
    /// </summary>
    public const string SourceGroupsIds = "SourceGroupsIDs";
    /// <summary>
    /// The Source group id input name
    /// </summary>
    public const string SourceGroupsName = "Source Groups";

    /// <summary>
    /// The RemoveFromAllGroups input key
    /// </summary>
    public const string RemoveFromAllExistingAndFutureGroups = "RemoveFromAllExistingAndFutureGroups";
    /// <summary>
    /// The RemoveFromAllGroups input name
    /// </summary>
    public const string RemoveFromExistingGroupsName = "Remove from all groups";

    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction()
    {
        // The source groups and remove-from-all inputs are optional, and only the target group is
        // required; the target defaults to one empty string, which the readers below treat as no
        // id.
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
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
                            Type = PropertyType.@string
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
                            Type = PropertyType.boolean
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
                            DefaultValue = new List<string> {string.Empty},
                            IsList = false,
                            Type = PropertyType.@string,
                            MaxStringLength = 100
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Retrieves the remove from all groups option from the action.
    /// </summary>
    /// <param name="actionInputs">The action inputs</param>
    /// <returns><c>True</c> if the action inputs contains information about remove from all existing and future groups.</returns>
    public static bool RetrieveRemoveFromAllGroupsFromAction(Dictionary<string, ActionInput> actionInputs)
    {
        // An absent remove-from-all input counts as false, so callers never need to check for the
        // key themselves.
        if (!actionInputs.TryGetValue(RemoveFromAllExistingAndFutureGroups, out var actionInput))
        {
            return false;
        }
            
        // Only the first value is read; a null input, empty value list or any text that
        // bool.TryParse rejects yields false rather than an error.
        return bool.TryParse(actionInput?.Values?.Value?.FirstOrDefault(), out var boolValue) && boolValue;
    }

    /// <summary>
    /// Retrieves the source group ids from the action.
    /// </summary>
    /// <param name="actionInputs">The action inputs.</param>
    /// <returns>The list of source group ids</returns>
    public static int[] RetrieveSourceGroupIdsFromAction(Dictionary<string, ActionInput> actionInputs)
    {
        // Source groups arrive as one comma-separated string in the first value, for example
        // "3,7,12" gives [3, 7, 12].
        if (!actionInputs.ContainsKey(SourceGroupsIds))
        {
            return [];
        }

        var groupIdsInput = actionInputs[SourceGroupsIds].Values?.Value?.FirstOrDefault();
        // A missing, empty or whitespace-only value means no source groups.
        if (string.IsNullOrWhiteSpace(groupIdsInput))
        {
            return [];
        }

        var groupIdsList = new List<int>();
        foreach (var item in groupIdsInput.Split(','))
        {
            // One bad entry discards the whole list: "3,x,12" returns an empty array, not [3, 12].
            // Entries such as " 7" with surrounding whitespace still parse, because int.TryParse
            // allows leading and trailing white space.
            if (!int.TryParse(item, out var groupId))
            {
                return [];
            }

            groupIdsList.Add(groupId);
        }

        return groupIdsList.ToArray();
    }

    /// <summary>
    /// Retrieves the source group ids from the action.
    /// </summary>
    /// <param name="actionInputStrings">The action inputs</param>
    /// <returns>The source group ids</returns>
    public static int[] RetrieveSourceGroupIdsFromAction(IReadOnlyDictionary<string, string> actionInputStrings)
    {
        // Converts the string map to action inputs so both overloads share one parsing rule.
        return RetrieveSourceGroupIdsFromAction(actionInputStrings.ToActionInputDictionary());
    }

    /// <summary>
    /// Retrieves the target group id from the action.
    /// </summary>
    /// <param name="actionInputs">The action inputs</param>
    /// <returns>The target group id</returns>
    public static int? RetrieveTargetGroupIdFromAction(Dictionary<string, ActionInput> actionInputs)
    {
        // A missing target key gives null; a present key with a non-numeric value such as the
        // empty default also gives null.
        if (!actionInputs.ContainsKey(GroupId))
        {
            return null;
        }
    
        // Assumes that Values and its list exist and hold at least one entry; otherwise the
        // indexer throws instead of returning null.
        return int.TryParse(actionInputs[GroupId].Values.Value[0], out var targetGroupId) ? targetGroupId : null;
    }

    /// <summary>
    /// Retrieves the target group id from the action.
    /// </summary>
    /// <param name="actionInputStrings">The action inputs</param>
    public static int? RetrieveTargetGroupIdFromAction(IReadOnlyDictionary<string, string> actionInputStrings)
    {
        return RetrieveTargetGroupIdFromAction(actionInputStrings.ToActionInputDictionary());
    }

    /// <summary>
    /// Retrieves all group ids from the action inputs
    /// </summary>
    /// <param name="actionInputStrings">The action inputs</param>
    /// <returns>Array of group ids</returns>
    public static int[] RetrieveAllGroupsIdsFromActionInputs(IReadOnlyDictionary<string, string> actionInputStrings)
    {
        // The inputs are converted once and then shared by both readers.
        var actionInputs = actionInputStrings.ToActionInputDictionary();
        var sourceGroups = RetrieveSourceGroupIdsFromAction(actionInputs);
        var targetGroup = RetrieveTargetGroupIdFromAction(actionInputs);
        
        // With no valid target, only the source ids come back, for example [3, 7].
        if (targetGroup is null)
        {
            return sourceGroups;
        }

        // The target is appended last, so sources [3, 7] with target 9 give [3, 7, 9]; duplicates
        // are kept.
        var result = sourceGroups.ToList();
        result.Add(targetGroup.Value);
        
        return result.ToArray();
    }
}
