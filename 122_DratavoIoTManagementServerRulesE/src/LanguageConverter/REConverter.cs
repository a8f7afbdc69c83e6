/*
 * Turns rule views into RuleDef trees and serializes them to JSON. Each public Convert overload
 * builds a RuleDef with its private builder and hands it to SerializeRule, which can wrap it
 * together with a ruleId. Automation and compliance rules share one shape: an each block over the
 * selected devices, whose nested rule holds a single top condition that joins all view conditions,
 * with the actions in its thenBlock. Action and enrollment rules are only a flat list of actions.
 * ConvertActions, ConvertActionFlow and ConvertDataType are shared by the builders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Dratavo.IoT.Common.Definitions.ConstTypes;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.LanguageConverter
{
    /// <summary>
    /// Has no instance fields and creates new objects on every call; the only shared member is the
    /// static serializer options object.
    /// </summary>
    public class REConverter
    {
        /// <summary>
        ///  Takes a Action Rule from the AppView structure to the RE structure.
        /// </summary>
        /// <param name="ruleId">Only used on edit. After a editing a rule with a known ruleId, a A JSON property must be added indicating which ruleId the payload is for. </param>
        public string Convert(InputActionRuleView inputActionRuleView, int? ruleId = null)
        {
            // Action rules get no each block and no conditions: only a top-level actions list,
            // plus collectedDeviceProperties for data collection rules.
            var ruleDef = ConvertActionRule(inputActionRuleView);
            // Without a ruleId the JSON is the bare RuleDef; with one, it is nested under ruleDef
            // next to ruleId.
            return SerializeRule(ruleDef, ruleId);
        }

        /// <summary>
        ///  Takes a Automation Rule from the AppView structure to the RE structure.
        /// </summary>
        /// <param name="ruleId">Only used on edit. After a editing a rule with a known ruleId, a A JSON property must be added indicating which ruleId the payload is for. </param>
        public string Convert(InputIndividualAutomationRuleView inputIndividualAutomationRuleView,
            int? ruleId = null)
        {
            RuleDef individualAutomationRuleDef = ConvertIndividualAutomationRule(inputIndividualAutomationRuleView);
            string json = SerializeRule(individualAutomationRuleDef, ruleId);

            return json;
        }

        /// <summary>
        /// Builds eachBlock, then ruleToEach, then one ConditionDef. Its LogicDef joins every view
        /// condition under ConditionRelation, and its thenBlock holds the converted actions. Every
        /// overall group is attached to every overall device type: types [3, 5] with groups [10]
        /// give deviceTypeIdToGroupIds {3: [10], 5: [10]}.
        /// </summary>
        private RuleDef ConvertIndividualAutomationRule(InputIndividualAutomationRuleView inputIndividualAutomationRuleView)
        {
            var individualAutomationRuleDef = new RuleDef();
            individualAutomationRuleDef.eachBlock = new EachDef();
            // The map is created even when it stays empty, so the each block always writes a
            // deviceTypeIdToGroupIds object. deviceIds, by contrast, stays null and is omitted
            // when the view has none.
            individualAutomationRuleDef.eachBlock.deviceTypeIdToGroupIds =
                new Dictionary<int, List<int>>();

            // The deviceIds will be underneath the to-each loop
            if (inputIndividualAutomationRuleView.OverallDeviceTypeIds != null)
            {
                foreach (var deviceTypeId in inputIndividualAutomationRuleView.OverallDeviceTypeIds)
                {
                    // The list is assigned by index, so a repeated type id resets its list and
                    // does not double the groups.
                    individualAutomationRuleDef.eachBlock.deviceTypeIdToGroupIds[deviceTypeId] = new List<int>();

                    // Groups given without any device type are dropped, because groups are only
                    // stored under a type key.
                    if (inputIndividualAutomationRuleView.OverallDeviceGroupIds != null)
                    {
                        foreach (var deviceGroupId in inputIndividualAutomationRuleView.OverallDeviceGroupIds)
                        {
                            individualAutomationRuleDef.eachBlock.deviceTypeIdToGroupIds[deviceTypeId].Add(deviceGroupId);
                        }
                    }
                }
            }

            if (inputIndividualAutomationRuleView.OverallDeviceIds != null)
            {
                // The ids are copied into a new list rather than sharing the view's list.
                individualAutomationRuleDef.eachBlock.deviceIds = new List<int>();
                individualAutomationRuleDef.eachBlock.deviceIds.AddRange(inputIndividualAutomationRuleView.OverallDeviceIds);
            }

            individualAutomationRuleDef.eachBlock.ruleToEach = new RuleDef();
            individualAutomationRuleDef.eachBlock.ruleToEach.conditions = new List<ConditionDef>();
            // The single top condition. Its parts list is filled below, after the node is already
            // attached, which works because the list is held by reference.
            var theConditionBlockOfTheOverallIfEachBlock = new ConditionDef();

            theConditionBlockOfTheOverallIfEachBlock.LogicDef = new LogicDef();
            // The enum member's name is written as text, so renaming a member changes the JSON.
            theConditionBlockOfTheOverallIfEachBlock.LogicDef.operation =
                inputIndividualAutomationRuleView.ConditionRelation.ToString();
            theConditionBlockOfTheOverallIfEachBlock.LogicDef.parts = new List<ConditionDef>();
            theConditionBlockOfTheOverallIfEachBlock.thenBlock = new RuleDef();
            // Each action takes IsTransitionRule as its useTransitionLogic flag.
            theConditionBlockOfTheOverallIfEachBlock.thenBlock.actions = ConvertActions(
                inputIndividualAutomationRuleView.Actions,
                inputIndividualAutomationRuleView.IsTransitionRule);

            individualAutomationRuleDef.eachBlock.ruleToEach.conditions.Add(theConditionBlockOfTheOverallIfEachBlock);

            // Conditions is iterated without a null check, so a null list throws
            // NullReferenceException. An empty list leaves parts empty.
            foreach (var oldCondition in inputIndividualAutomationRuleView.Conditions)
            {
                // For property-to-property conditions, ComparisonValue is used as the second
                // property id; otherwise it is the constant to compare with.
                if (oldCondition.IsPropertyToPropertyComparison)
                {
                    var conditionDef = new CompareDevicePropToPropDef();

                    conditionDef.comparison = oldCondition.ComparisonOperator;
                    conditionDef.property1Id = oldCondition.Property;
                    conditionDef.property2Id = oldCondition.ComparisonValue;
                    conditionDef.dataType = ConvertDataType(oldCondition.PropertyType);

                    var condition = new ConditionDef();
                    condition.CompareDevicePropToPropDef = conditionDef;

                    theConditionBlockOfTheOverallIfEachBlock.LogicDef.parts.Add(condition);
                }
                else
                {
                    var conditionDef = new CompareDevicePropToConstantDef();

                    conditionDef.comparison = oldCondition.ComparisonOperator;
                    conditionDef.propertyId = oldCondition.Property;
                    conditionDef.value = oldCondition.ComparisonValue;
                    conditionDef.dataType = ConvertDataType(oldCondition.PropertyType);

                    var condition = new ConditionDef();
                    condition.CompareDevicePropToConstantDef = conditionDef;

                    theConditionBlockOfTheOverallIfEachBlock.LogicDef.parts.Add(condition);
                }
            }

            return individualAutomationRuleDef; 
        }

        public string Convert(InputEnrollmentRuleView inputEnrollmentRuleView, int? ruleId = null)
        {
            // Enrollment rules, like action rules, serialize to a RuleDef that holds only an
            // actions list, with the transition flag off.
            var ruleDef = ConvertEnrollmentRule(inputEnrollmentRuleView);

            return SerializeRule(ruleDef, ruleId);
        }

        /// <summary>
        ///  Takes a Compliance Rule from the AppView structure to the RE structure.
        /// </summary>
        /// <param name="ruleId">
        ///  Only used on edit. After a editing a rule with a known ruleId, a property must be added indicating which ruleId the payload is for.
        /// </param>
        public string Convert(
            InputComplianceRuleView inputComplianceRuleView,
            ConditionActionView setPassAction,
            ConditionActionView setFailAction,
            int? ruleId = null)
        {
            // setPassAction and setFailAction are extra actions that set the compliance status.
            // They are added beside the view's own actions, not taken from them.
            RuleDef converted = ConvertComplianceRule(inputComplianceRuleView, setPassAction, setFailAction);
            string json = SerializeRule(converted, ruleId);

            return json;
        }

        public REConverter()
        {
        }

        /// <summary>
        /// Uses the same each-block shape as the automation builder, with two differences. The
        /// device type and the group arrive as single optional values, and the top condition also
        /// gets an elseBlock. The thenBlock lists the view's actions followed by the fail-status
        /// action; the elseBlock lists only the pass-status action.
        /// </summary>
        private RuleDef ConvertComplianceRule(
            InputComplianceRuleView inputComplianceRuleView,
            ConditionActionView setPassAction,
            ConditionActionView setFailAction)
        {

            // deviceIds holds the view's own list instance, unlike the copy made in the automation
            // builder. A null list is omitted from the JSON.
            var complianceRuleDef = new RuleDef
            {               
                eachBlock = new EachDef
                {
                    deviceIds = inputComplianceRuleView.OverallDeviceIds,
                    deviceTypeIdToGroupIds = new Dictionary<int, List<int>>()
                }
            };

            // At most one type key is created. DeviceTypeInDeviceGroups 4 with
            // OverallDeviceGroupId 12 gives {4: [12]}; without a group id it gives {4: []}.
            if (inputComplianceRuleView.DeviceTypeInDeviceGroups.HasValue)
            {
                complianceRuleDef.eachBlock.deviceTypeIdToGroupIds[inputComplianceRuleView.DeviceTypeInDeviceGroups.Value] = new List<int>();
                
                // A group id given without a device type is ignored.
                if (inputComplianceRuleView.OverallDeviceGroupId.HasValue)
                {
                    complianceRuleDef.eachBlock.deviceTypeIdToGroupIds[inputComplianceRuleView.DeviceTypeInDeviceGroups.Value].Add(inputComplianceRuleView.OverallDeviceGroupId.Value);
                }
            }

            complianceRuleDef.eachBlock.ruleToEach = new RuleDef
            {
                conditions = new List<ConditionDef>()
            };

            var theConditionBlockOfTheOverallIfEachBlock = new ConditionDef
            {
                LogicDef = new LogicDef()
                {
                    operation = inputComplianceRuleView.ConditionRelation.ToString(),
                    parts = new List<ConditionDef>()
                },
                thenBlock = new RuleDef
                {
                    actions = ConvertActions(
                        inputComplianceRuleView.Actions, 
                        inputComplianceRuleView.IsTransitionRule)
                }
            };

            // ConvertActions returns a new list even when the view's actions are null, so the Add
            // below has a list to append to.
            var failAction = ConvertSetComplianceStatusAction(setFailAction, inputComplianceRuleView.IsTransitionRule);
            
            // The fail-status action is placed last in thenBlock, after all of the view's actions.
            theConditionBlockOfTheOverallIfEachBlock.thenBlock.actions.Add(failAction);

            var passAction = ConvertSetComplianceStatusAction(setPassAction, inputComplianceRuleView.IsTransitionRule);

            theConditionBlockOfTheOverallIfEachBlock.elseBlock = new RuleDef
            {
                actions = new List<ActionDef> { passAction }
            };

            complianceRuleDef.eachBlock.ruleToEach.conditions.Add(theConditionBlockOfTheOverallIfEachBlock);

            // Leaf conditions are built the same way as in ConvertIndividualAutomationRule; a
            // change to one loop has no effect on the other.
            foreach (var oldCondition in inputComplianceRuleView.Conditions)
            {
                if (oldCondition.IsPropertyToPropertyComparison)
                {
                    var conditionDef = new CompareDevicePropToPropDef
                    {

                        comparison = oldCondition.ComparisonOperator,
                        property1Id = oldCondition.Property,
                        property2Id = oldCondition.ComparisonValue,
                        dataType = ConvertDataType(oldCondition.PropertyType)
                    };

                    var condition = new ConditionDef
                    {
                        CompareDevicePropToPropDef = conditionDef
                    };

                    theConditionBlockOfTheOverallIfEachBlock.LogicDef.parts.Add(condition);
                }
                else
                {
                    var conditionDef = new CompareDevicePropToConstantDef
                    {
                        comparison = oldCondition.ComparisonOperator,
                        propertyId = oldCondition.Property,
                        value = oldCondition.ComparisonValue,
                        dataType = ConvertDataType(oldCondition.PropertyType)
                    };

                    var condition = new ConditionDef
                    {
                        CompareDevicePropToConstantDef = conditionDef
                    };

                    theConditionBlockOfTheOverallIfEachBlock.LogicDef.parts.Add(condition);
                }
            }

            return complianceRuleDef;
        }

        private RuleDef ConvertActionRule(InputActionRuleView inputActionRuleView)
        {
            var actionRuleDef = new RuleDef();

            // Action rules always pass false as the transition flag.
            actionRuleDef.actions = ConvertActions(inputActionRuleView.Actions, false);
            
            // setup the custom action for data collection rules
            if (inputActionRuleView.IsDataCollectionRule)
            {
                // The view's property list is stored as is, not copied.
                actionRuleDef.collectedDeviceProperties = inputActionRuleView.CollectedDeviceProperties;

                // For data collection rules, every action name gets a suffix, so an ActionId
                // "reboot" becomes "reboot&datacollection()".
                foreach (var action in actionRuleDef.actions)
                {
                    action.actionName += "&datacollection()";
                }
            }

            return actionRuleDef;
        }

        private RuleDef ConvertEnrollmentRule(InputEnrollmentRuleView inputEnrollmentRuleView)
        {
            return new RuleDef
            {
                actions = ConvertActions(inputEnrollmentRuleView.Actions, false)
            };
        }

        /// <summary>
        /// IncludeFields is needed because the Def classes expose public fields rather than
        /// properties. Null members are skipped, so unset optional fields are left out of the JSON.
        /// No naming policy is set, so field names are written exactly as declared.
        /// </summary>
        private static readonly JsonSerializerOptions RuleJsonSerializerOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            IncludeFields = true,
            WriteIndented = true
        };

        /// <summary>
        ///  Serializes a RuleDef instance into a JSON string,
        /// </summary>
        /// <param name="ruleId">
        ///  Only used on edit. After a editing a rule with a known ruleId, a property must be added indicating which ruleId the payload is for.
        /// </param>
        private string SerializeRule(RuleDef ruleDef, int? ruleId = null)
        {
            // With ruleId 7 the output is {"ruleId": 7, "ruleDef": {...}}, using the anonymous
            // type's member names; without a ruleId it is the RuleDef object itself.
            if (!ruleId.HasValue)
            {
                return JsonSerializer.Serialize(ruleDef, RuleJsonSerializerOptions);
            }

            var additionalProperties = new
            {
                ruleId = ruleId.Value,
                ruleDef
            };

            return JsonSerializer.Serialize(additionalProperties, RuleJsonSerializerOptions);
        }

        /// <summary>
        /// A null list gives an empty list rather than null, which the compliance builder relies on
        /// when it appends. For each view action, this copies the name, device ids and inputs,
        /// builds the type-to-group map, and converts the failure flow.
        /// </summary>
        private List<ActionDef> ConvertActions(List<ConditionActionView> oldActions, bool isTransition)
        {
            var actions = new List<ActionDef>();
            if (oldActions == null)
            {
                return actions;
            }

            foreach (var oldAction in oldActions)
            {                
                var action = new ActionDef
                {
                    actionName = oldAction.ActionId,
                    deviceIds = oldAction.DeviceIds,
                    deviceTypeIdToGroupIds = GetDeviceTypeToGroupIds(oldAction.DeviceTypeIds, oldAction.DeviceTypeInDeviceGroups),
                    inputs = new Dictionary<string, ActionInput>()
                };

                // Inputs is iterated without a null check. Each input is stored under its key and
                // also carries that key as Id. Values refers to the view's own object.
                // Dictionary.Add throws ArgumentException if two inputs share a key.
                foreach (var input in oldAction.Inputs)
                {
                    action.inputs.Add(input.Key,
                        new ActionInput
                        {
                            Id = input.Key,
                            Values = input.Value.Values
                        });
                }

                action.useTransitionLogic = isTransition;
                // A null Flow gives a null flow field, which the serializer omits.
                action.flow = ConvertActionFlow(oldAction.Flow);

                actions.Add(action);
            }

            return actions;
        }

        private static ActionFlowDef? ConvertActionFlow(ActionFlowView? actionFlow)
        {
            if (actionFlow == null)
            {
                return null;
            }

            return new ActionFlowDef()
            {
                onFail = ConvertActionFailFlow(actionFlow.OnFail)
            };
        }

        /// <summary>
        /// Maps the view enums one to one onto the Def enums. A Reaction without a mapping throws
        /// ArgumentOutOfRangeException. A null RetryFailReaction stays null; other unmapped values
        /// throw the same way. goToIndex and retryAttemptLimit are copied unchanged, nulls
        /// included.
        /// </summary>
        internal static ActionFailFlowDef? ConvertActionFailFlow(ActionFailFlowView? actionFlowOnFail)
        {
            if (actionFlowOnFail == null)
            {
                return null;
            }

            return new ActionFailFlowDef()
            {
                reaction = actionFlowOnFail.Reaction switch
                {
                    ActionFailReaction.Interrupt => ActionFailReactionDef.Interrupt,
                    ActionFailReaction.Continue => ActionFailReactionDef.Continue,
                    ActionFailReaction.GoTo => ActionFailReactionDef.GoTo,
                    ActionFailReaction.Retry => ActionFailReactionDef.Retry,
                    _ => throw new ArgumentOutOfRangeException(nameof(actionFlowOnFail.Reaction), actionFlowOnFail.Reaction, null)
                },

                retryFailReaction = actionFlowOnFail.RetryFailReaction switch
                {
                    ActionRetryFailReaction.Interrupt => ActionRetryFailReactionDef.Interrupt,
                    ActionRetryFailReaction.Continue => ActionRetryFailReactionDef.Continue,
                    ActionRetryFailReaction.GoTo => ActionRetryFailReactionDef.GoTo,
                    null => null,
                    _ => throw new ArgumentOutOfRangeException(nameof(actionFlowOnFail.RetryFailReaction), actionFlowOnFail.RetryFailReaction, null)
                },

                goToIndex = actionFlowOnFail.GoToIndex,
                retryAttemptLimit = actionFlowOnFail.RetryAttemptLimit
            };
        }

        /// <summary>
        /// Unlike ConvertActions, this sets no device ids, type map or flow. Those fields stay null
        /// and are omitted, so only the name, the inputs and the transition flag are written.
        /// </summary>
        private ActionDef ConvertSetComplianceStatusAction(ConditionActionView action, bool isTransition)
        {
            var result = new ActionDef
            {
                actionName = action.ActionId,
                inputs = new Dictionary<string, ActionInput>()
            };

            foreach (var input in action.Inputs)
            {
                result.inputs.Add(input.Key,
                    new ActionInput
                    {
                        Id = input.Key,
                        Values = input.Value.Values
                    });
            }

            result.useTransitionLogic = isTransition;
            return result;
        }

        /// <summary>
        /// Listed device types map to null, meaning no group list. The typeInGroups entry is
        /// written last, so it overrides a listed type with the same id: types [1, 2] with
        /// typeInGroups (2, [8, 9]) give {1: null, 2: [8, 9]}. The result is never null and is
        /// empty when both inputs are null.
        /// </summary>
        private Dictionary<int, List<int>>? GetDeviceTypeToGroupIds(
            List<int>? deviceTypeIds,
            DeviceTypeInDeviceGroups? typeInGroups)
        {
            var dict = new Dictionary<int, List<int>>();

            if (deviceTypeIds != null)
            {
                foreach (var typeId in deviceTypeIds)
                {
                    // null! only silences the nullable warning; the stored value really is null.
                    dict[typeId] = null!;
                }
            }

            if (typeInGroups != null)
            {
                dict[typeInGroups.DeviceTypeId] = typeInGroups.DeviceGroupIds;
            }

            return dict;
        }

        /// <summary>
        /// Collapses property types into four type names: every integer width becomes "int", Float
        /// and Double become "float", and the date and time kinds become "time". Any type not
        /// listed falls through to "string"; for example, PropertyType.ULong gives "int".
        /// </summary>
        private string ConvertDataType(PropertyType propertyType)
        {
            return propertyType switch
            {
                PropertyType.Bool => "bool",
                PropertyType.Int or PropertyType.Long or PropertyType.UInt or PropertyType.ULong or PropertyType.SByte or PropertyType.Byte => "int",
                PropertyType.Float or PropertyType.Double => "float",
                PropertyType.Datetime or PropertyType.DatetimeTz or PropertyType.Date or PropertyType.Time => "time",
                _ => "string"
            };
        }
    }
}
