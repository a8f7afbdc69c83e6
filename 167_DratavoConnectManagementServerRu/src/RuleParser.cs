/*
 * Builds an engine rule from a stored rule row by deserializing its RuleJson into the matching
 * view type, then creating either a RuleAction or a RuleConditional from that view. Fill copies
 * the row's common fields and replaces the rule's relevant entities with the overall device, type
 * and group targets. Action-block or condition targets are then merged into those entities.
 * Conditions become comparison expressions typed through DataType, and action views become
 * ActionBlocks with copied inputs and an optional fail flow. Each public method returns the engine
 * rule together with the deserialized view.
 */
using System.Text.Json;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using DbRule = Dratavo.Connect.ManagementServer.DataStructures.RuleEntities.Rule;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2;

/// <summary>
/// Turns a stored rule (its RuleJson) into an engine rule. Each instance should parse a single
/// rule.
/// </summary>
public class RuleParser
{
    public (RuleBase ruleBase, InputActionRuleView inputRule) ParseActionRule(DbRule dbRule)
    {
        var input = Deserialize<InputActionRuleView>(dbRule);
        var rule = new RuleAction
        {
            actionBlocks = ParseActionBlocks(input.Actions),
            collectedDeviceProperties = input.CollectedDeviceProperties,
        };
        // Fill assigns a fresh RelevantEntities, so the Merge of action-block targets has to come
        // after it, or those targets would be lost.
        Fill(rule, dbRule, false, input.OverallDeviceIds, input.OverallDeviceTypeIds, null, null);
        rule.relevantEntities!.Merge(rule.actionBlocks);
        return (rule, input);
    }

    public (RuleBase ruleBase, InputIndividualAutomationRuleView inputRule) ParseConditionalRule(DbRule dbRule)
    {
        var input = Deserialize<InputIndividualAutomationRuleView>(dbRule);
        // Passing null as the else blocks gives this rule no else branch, so devices failing the
        // conditions get no actions.
        var rule = ParseConditional(input.ConditionRelation, input.Conditions,
            ParseActionBlocks(input.Actions), null);
        Fill(rule, dbRule, input.IsTransitionRule, input.OverallDeviceIds, input.OverallDeviceTypeIds, null, null);
        // Condition targets are added after Fill for the same reason as the Merge in
        // ParseActionRule.
        AddConditionEntities(rule.relevantEntities!, input.Conditions);
        return (rule, input);
    }

    public (RuleBase ruleBase, InputEnrollmentRuleView inputRule) ParseEnrollmentRule(DbRule dbRule)
    {
        var input = Deserialize<InputEnrollmentRuleView>(dbRule);
        var rule = new RuleAction { actionBlocks = ParseActionBlocks(input.Actions) };
        // Enrollment rules take no overall device ids, only device types, each covering all groups
        // of that type.
        Fill(rule, dbRule, false, null, input.OverallDeviceTypeIds, null, null);
        rule.relevantEntities!.Merge(rule.actionBlocks);
        // Enrollment rules run on their trigger event for devices of their types.
        rule.eventId = input.TriggerType.ToString();
        // The list is copied, so later changes to the view's type ids do not reach the rule.
        rule.eventDeviceTypeIds = input.OverallDeviceTypeIds?.ToList() ?? new();
        return (rule, input);
    }

    /// <summary>
    /// Devices meeting the conditions get the compliant action; the others get the not-compliant
    /// action followed by the rule's own actions.
    /// </summary>
    public (RuleBase ruleBase, InputComplianceRuleView inputRule) ParseComplianceRule(DbRule dbRule,
        ConditionActionView compliantData, ConditionActionView notCompliantData)
    {
        var input = Deserialize<InputComplianceRuleView>(dbRule);
        // The not-compliant action comes first, and the rule's own actions keep their stored order
        // after it.
        var elseActions = new List<ConditionActionView> { notCompliantData };
        if (input.Actions != null) elseActions.AddRange(input.Actions);
        var rule = ParseConditional(input.ConditionRelation, input.Conditions,
            ParseActionBlocks(new List<ConditionActionView> { compliantData }), ParseActionBlocks(elseActions));
        // For example, a type id of 7 with group 12 is stored as {7: [12]}. With no group id it is
        // stored as {7: null}, which RuleEvalHelper treats as every device of type 7.
        Fill(rule, dbRule, input.IsTransitionRule, input.OverallDeviceIds, null,
            input.DeviceTypeInDeviceGroups, input.OverallDeviceGroupId);
        AddConditionEntities(rule.relevantEntities!, input.Conditions);
        return (rule, input);
    }

    /// <summary>
    /// A null RuleJson is passed on as empty text, which the serializer rejects with its own
    /// exception. A JSON null literal deserializes to null and raises the InvalidOperationException
    /// instead.
    /// </summary>
    private static T Deserialize<T>(DbRule dbRule)
    {
        return JsonSerializer.Deserialize<T>(dbRule.RuleJson ?? "", JsonSerializerUtilities.DefaultOptions)
               ?? throw new InvalidOperationException($"rule {dbRule.Id} has no rule json");
    }

    /// <summary>
    /// Any relation other than AND becomes "OR". Null conditions give an empty expression list, not
    /// null.
    /// </summary>
    private static RuleConditional ParseConditional(ConditionRelation relation,
        List<ConditionView>? conditions, List<ActionBlock> thenBlocks, List<ActionBlock>? elseBlocks)
    {
        return new RuleConditional
        {
            conditionJoiner = relation == ConditionRelation.AND ? "AND" : "OR",
            expressions = (conditions ?? new()).Select(ParseExpression).ToList(),
            thenActionBlocks = thenBlocks,
            elseActionBlocks = elseBlocks!,
        };
    }

    private static void Fill(RuleBase rule, DbRule dbRule, bool isTransitionRule, List<int>? deviceIds,
        List<int>? deviceTypeIds, int? groupDeviceTypeId, int? groupId)
    {
        rule.id = dbRule.Id;
        // A missing name becomes an empty string, so later string use does not meet null.
        rule.name = dbRule.Name ?? "";
        rule.isActive = dbRule.IsActive;
        rule.lastFired = dbRule.LastFired;
        rule.type = dbRule.RuleType;
        rule.isTransitionRule = isTransitionRule;
        rule.collectedDeviceProperties ??= (rule as RuleAction)?.collectedDeviceProperties;
        var entities = new RelevantEntities();
        entities.AddDevices(deviceIds);
        // Each overall type id is mapped to null, meaning all groups of that type.
        entities.AddTypeGroups(TypeGroups(deviceTypeIds, null));
        if (groupDeviceTypeId != null)
        {
            entities.AddTypeGroups(new Dictionary<int, List<int>>
            {
                [groupDeviceTypeId.Value] = groupId == null ? null! : new List<int> { groupId.Value }
            });
        }
        rule.relevantEntities = entities;
    }

    /// <summary>
    /// The typeInGroups entry is written last, so for a type that is also listed alone it replaces
    /// the null with its group list. For example, types [3,5] and {5,[9]} give {3:null, 5:[9]}. An
    /// empty group list is skipped, which leaves that type covering all of its groups.
    /// </summary>
    private static Dictionary<int, List<int>> TypeGroups(List<int>? deviceTypeIds, DeviceTypeInDeviceGroups? typeInGroups)
    {
        var result = new Dictionary<int, List<int>>();
        // A type listed alone covers all its groups (null).
        foreach (var typeId in deviceTypeIds ?? new()) result[typeId] = null!;
        if (typeInGroups is { DeviceGroupIds.Count: > 0 }) result[typeInGroups.DeviceTypeId] = typeInGroups.DeviceGroupIds;
        return result;
    }

    private static void AddConditionEntities(RelevantEntities entities, List<ConditionView>? conditions)
    {
        // Devices and types from every condition are added, so the rule's entities include
        // whatever devices its conditions read.
        foreach (var condition in conditions ?? new())
        {
            entities.AddDevices(condition.DeviceIds);
            entities.AddTypeGroups(TypeGroups(condition.DeviceTypeIds, condition.DeviceTypeInDeviceGroups));
        }
    }

    /// <summary>
    /// Property-to-property comparisons and constant comparisons both receive the comparison value,
    /// with a missing value passed as an empty string.
    /// </summary>
    private static IExpression ParseExpression(ConditionView condition)
    {
        var dataType = DataType(condition.PropertyType);
        if (condition.IsPropertyToPropertyComparison)
        {
            return new CompareDevicePropToPropExpression(condition.Property, condition.ComparisonOperator,
                condition.ComparisonValue ?? "", dataType);
        }

        return new CompareDevicePropToConstantExpression(condition.Property, condition.ComparisonOperator,
            condition.ComparisonValue ?? "", dataType);
    }

    /// <summary>Maps a property type to the data type names the expression evaluator knows.</summary>
    private static string DataType(PropertyType propertyType) => propertyType switch
    {
        PropertyType.boolean => "bool",
        PropertyType.@byte or PropertyType.@short or PropertyType.unsignedshort or PropertyType.integer
            or PropertyType.unsignedinteger or PropertyType.@long or PropertyType.unsignedlong => "int",
        PropertyType.@float or PropertyType.@double => "float",
        PropertyType.time or PropertyType.date or PropertyType.datetime => "time",
        _ => "string",
    };

    /// <summary>
    /// A null view list yields an empty list. Blocks are kept in view order, which is the sequence
    /// the action flow indices refer to.
    /// </summary>
    private static List<ActionBlock> ParseActionBlocks(List<ConditionActionView>? actionViews)
    {
        var actionBlocks = new List<ActionBlock>();
        foreach (var actionView in actionViews ?? new())
        {
            // Inputs are copied into new ActionInput objects, and null value lists become empty
            // lists. A null input map becomes an empty dictionary.
            var actionBlock = new ActionBlock
            {
                actionName = actionView.ActionId,
                inputs = actionView.Inputs?.ToDictionary(kv => kv.Key,
                             kv => new ActionInput { Id = kv.Value.Id, Values = kv.Value.Values?.ToList() ?? new() })
                         ?? new(),
                relevantEntities = new RelevantEntities(),
            };
            actionBlock.relevantEntities.AddDevices(actionView.DeviceIds);
            actionBlock.relevantEntities.AddTypeGroups(TypeGroups(actionView.DeviceTypeIds, actionView.DeviceTypeInDeviceGroups));

            // Without an onFail definition no flow is set. Missing goToIndex or retryAttemptLimit
            // become 0.
            if (actionView.Flow?.OnFail is { } failDef)
            {
                // An unrecognized reaction falls back to Interrupt. Retry pairs RetryAttemptLimit
                // with its own follow-up reaction. For example, limit 3 with a GoTo follow-up and
                // GoToIndex 2 yields ActionFlowReactionRetry(3, GoTo(2)), since both GoTo cases
                // read the same GoToIndex.
                var flowReaction = failDef.Reaction switch
                {
                    ActionFailReaction.Interrupt => (IFailFlowReaction)ActionFlowReactionInterrupt.Instance,
                    ActionFailReaction.Continue => ActionFlowReactionContinue.Instance,
                    ActionFailReaction.GoTo => new ActionFlowReactionGoTo(failDef.GoToIndex.GetValueOrDefault()),
                    ActionFailReaction.Retry => new ActionFlowReactionRetry(failDef.RetryAttemptLimit.GetValueOrDefault(), failDef.RetryFailReaction switch
                    {
                        ActionRetryFailReaction.Continue => ActionFlowReactionContinue.Instance,
                        ActionRetryFailReaction.GoTo => new ActionFlowReactionGoTo(failDef.GoToIndex.GetValueOrDefault()),
                        _ => ActionFlowReactionInterrupt.Instance,
                    }),
                    _ => ActionFlowReactionInterrupt.Instance
                };
                actionBlock.flow = new ActionFlow(flowReaction);
            }

            actionBlocks.Add(actionBlock);
        }

        return actionBlocks;
    }
}

/// <summary>
/// Used by the action and enrollment parsers to fold each block's targets into the rule's entities
/// after Fill.
/// </summary>
internal static class RelevantEntitiesParserExtensions
{
    /// <summary>Adds the targets of the action blocks to the rule's entities.</summary>
    public static void Merge(this RelevantEntities entities, IEnumerable<ActionBlock> actionBlocks)
    {
        foreach (var actionBlock in actionBlocks)
        {
            // The block's device ids are copied into a new list before they are added.
            entities.AddDevices(actionBlock.relevantEntities.deviceIds.ToList());
            entities.AddTypeGroups(actionBlock.relevantEntities.deviceTypeIdToGroupIds);
        }
    }
}
