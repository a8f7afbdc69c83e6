using Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions;
using JE = Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

/// <summary>
/// Used by RuleEngine
/// </summary>
internal class RuleParser
{
    /// <summary>
    /// The parser accumulates entities across calls, so each instance should parse a single rule;
    /// reusing one would mix entities from earlier rules.
    /// </summary>
    private RelevantEntities relevantConditionEntitiesAccumulator = new();
    private RelevantEntities relevantActionEntitiesAccumulator = new ();

    public Rule? ParseRuleFromJson(string json)
    {
        // Throws on bad JSON or an invalid structure; it never returns null, so the null-forgiving
        // uses below hold.
        var ruleDef = RuleValidator.ParseDefFromJson(json);
        var rule = parseRuleFromDefinition(ruleDef);

        rule!.relevantConditionEntities = relevantConditionEntitiesAccumulator;
        rule!.relevantActionEntities = relevantActionEntitiesAccumulator;
        return rule;
    }

    private Rule? parseRuleFromDefinition(JE.RuleDef? ruleDef)
    {
        if (ruleDef == null) return null;
        return new Rule
        {
            conditions = parseConditionsFromDefinition(ruleDef.conditions),
            actionBlocks = parseActionBlocksFromDefinition(ruleDef.actions),
            eachBlock = parseEachFromDefinition(ruleDef.eachBlock),
            collectedDeviceProperties = ruleDef.collectedDeviceProperties,
        };
    }

    private List<ConditionBlock>? parseConditionsFromDefinition(List<JE.ConditionDef>? conditionDefs)
    {
        if (conditionDefs == null) return null;
        var conditionBlocks = new List<ConditionBlock>();
        foreach (var conditionDef in conditionDefs)
        {
            ConditionBlock conditionBlock = new ConditionBlock();
            conditionBlock.rootExpression = parseExpressionFromDefinition(conditionDef);
            // Then and else are full nested rules, so conditions, actions and Each can recurse to
            // any depth.
            conditionBlock.thenBlock = parseRuleFromDefinition(conditionDef.thenBlock);
            conditionBlock.elseBlock = parseRuleFromDefinition(conditionDef.elseBlock);

            conditionBlocks.Add(conditionBlock);
        }
        return conditionBlocks;
    }


    private List<ActionBlock>? parseActionBlocksFromDefinition(List<JE.ActionDef>? actionDefs)
    {
        if(actionDefs == null) return null;
        var actionBlocks  = new List<ActionBlock>();
        foreach(var actionDef in actionDefs) 
        { 
            ActionBlock actionBlock = new ActionBlock();
            actionBlock.actionName = actionDef.actionName;

            actionBlock.relevantEntities.AddDevices(actionDef.deviceIds);
            actionBlock.relevantEntities.AddTypeGroups(actionDef.deviceTypeIdToGroupIds);


            // With transition logic the action starts in RESET; otherwise it may fire on every
            // evaluation.
            if(actionDef.useTransitionLogic)
                actionBlock.transitionState = JE.TransitionState.RESET;
            else
                actionBlock.transitionState = JE.TransitionState.ALWAYSALLOWED;


            actionBlock.inputs = actionDef.inputs;

            // Without an onFail definition no flow is set, so flow stays at whatever ActionBlock
            // defaults to.
            if (actionDef.flow?.onFail != null)
            {
                JE.ActionFailFlowDef failDef = actionDef.flow.onFail;
                
                // Unknown reactions fall back to Interrupt. Missing goToIndex or retryAttemptLimit
                // become 0.
                var flowReaction = failDef.reaction switch
                {
                    JE.ActionFailReactionDef.Interrupt => (IFailFlowReaction)ActionFlowReactionInterrupt.Instance,
                    JE.ActionFailReactionDef.Continue => ActionFlowReactionContinue.Instance,
                    JE.ActionFailReactionDef.GoTo => new ActionFlowReactionGoTo(failDef.goToIndex.GetValueOrDefault()),
                    JE.ActionFailReactionDef.Retry => new ActionFlowReactionRetry(failDef.retryAttemptLimit.GetValueOrDefault(), failDef.retryFailReaction switch
                    {
                        JE.ActionRetryFailReactionDef.Interrupt => (IRetryFailFlowReaction)ActionFlowReactionInterrupt.Instance,
                        JE.ActionRetryFailReactionDef.Continue => ActionFlowReactionContinue.Instance,
                        JE.ActionRetryFailReactionDef.GoTo => new ActionFlowReactionGoTo(failDef.goToIndex.GetValueOrDefault()),
                        _ => ActionFlowReactionInterrupt.Instance,
					}),
					_ => ActionFlowReactionInterrupt.Instance
				};

                actionBlock.flow = new ActionFlow(flowReaction);
            }


            actionBlocks.Add(actionBlock);

            //wire up our accumulators
            relevantActionEntitiesAccumulator.AddDevices(actionDef.deviceIds);
            relevantActionEntitiesAccumulator.AddTypeGroups(actionDef.deviceTypeIdToGroupIds);

		}
        return actionBlocks;
    }

    private EachBlock? parseEachFromDefinition(JE.EachDef? eachDef)
    {
        if (eachDef == null) return null;

        EachBlock each = new EachBlock();
        each.relevantEntities.AddDevices(eachDef.deviceIds);
        each.relevantEntities.AddTypeGroups(eachDef.deviceTypeIdToGroupIds);
        each.ruleBlock = parseRuleFromDefinition(eachDef.ruleToEach);

        //wire up our accumulators
        relevantConditionEntitiesAccumulator.AddDevices(eachDef.deviceIds);
        relevantConditionEntitiesAccumulator.AddTypeGroups(eachDef.deviceTypeIdToGroupIds);

		return each;
    }

    //if several expression kinds are specified on the same condition, only the first one found is used.
    private IExpression? parseExpressionFromDefinition(JE.ConditionDef condition)
    {
        if (condition == null) return null;

        if(condition.CompareDevicePropToConstantDef != null)
        {
            var exp = new CompareDevicePropToConstantExpression(
                condition.CompareDevicePropToConstantDef.deviceId,
                condition.CompareDevicePropToConstantDef.propertyId,
                condition.CompareDevicePropToConstantDef.comparison,
                condition.CompareDevicePropToConstantDef.value,
                condition.CompareDevicePropToConstantDef.dataType);

            // Inside Each or ListLogic the device id may be null; that is passed on to the
            // accumulator as is.
            relevantConditionEntitiesAccumulator.AddDevices(condition.CompareDevicePropToConstantDef.deviceId);
            return exp;
        }
        else if (condition.CompareDevicePropToPropDef != null)
        {
            var exp = new CompareDevicePropToPropExpression(
                condition.CompareDevicePropToPropDef.deviceId,
                condition.CompareDevicePropToPropDef.property1Id,
                condition.CompareDevicePropToPropDef.comparison,
                condition.CompareDevicePropToPropDef.property2Id,
                condition.CompareDevicePropToPropDef.dataType);

            relevantConditionEntitiesAccumulator.AddDevices(condition.CompareDevicePropToPropDef.deviceId);
            return exp;
        }
        else if(condition.LogicDef != null)
        {
            LogicExpression exp = new LogicExpression(condition.LogicDef.operation);

            foreach (var subDef in condition.LogicDef.parts)
            {
                // Parts may yield null when they hold no known expression kind, and are still
                // added.
                IExpression subExp = parseExpressionFromDefinition(subDef);

                exp.AddExpression(subExp);
            }
            return exp;
        }
        else if(condition.ListLogicDef != null)
        {
            // The base logic of a ListLogic is evaluated per listed device, so its comparisons may
            // lack a device id.
            LogicExpression subLogicExpression = new LogicExpression(condition.ListLogicDef.baseLogicDef.operation);
            foreach (var subDef in condition.ListLogicDef.baseLogicDef.parts)
            {
				IExpression subExp = parseExpressionFromDefinition(subDef);
				subLogicExpression.AddExpression(subExp);
			}


            ListLogicExpression listLogicExpression = new ListLogicExpression(
                condition.ListLogicDef.operation, 
                subLogicExpression,
                condition.ListLogicDef.deviceIds,
                condition.ListLogicDef.deviceTypeIdToGroupIds
				); 

            relevantConditionEntitiesAccumulator.AddDevices(condition.ListLogicDef.deviceIds);
            relevantConditionEntitiesAccumulator.AddTypeGroups(condition.ListLogicDef.deviceTypeIdToGroupIds);

            return listLogicExpression;
        }
		else if (condition.ValidTimeDef != null)
		{
			// Parsing throws on an unknown weekday name or an unparseable time; the validator does
			// not check these.
			var exp = new ValidTimeExpression()
			{
				fromWeekday = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), condition.ValidTimeDef.fromWeekday),
				toWeekday = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), condition.ValidTimeDef.toWeekday),
				fromTime = DateTimeOffset.Parse(condition.ValidTimeDef.fromTime),
				toTime = DateTimeOffset.Parse(condition.ValidTimeDef.toTime)
			};

            return exp;
		}
		// Reached only when no expression kind is set, which the validator rejects at top level.
		return null;
    }
}
