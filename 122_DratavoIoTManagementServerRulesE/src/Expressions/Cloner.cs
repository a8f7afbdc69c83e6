/*
 * Produces device-bound deep copies of rule trees, so a template rule or expression can be
 * evaluated separately for each device. CloneRuleForDevice walks the condition blocks and action
 * blocks and passes each root expression to CloneUnknownExpressionForDevice. That method
 * dispatches on the concrete expression type and recurses through LogicExpression parts.
 * Comparison expressions take the given device id unless they already carry one, and action blocks
 * with no target entities are pointed at that device. The class holds no state, so its methods can
 * be called in any order.
 */
using System;
using System.Collections.Generic;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceTypeEntities;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions
{
    //this class clones the expressions but sets a device id on things like CompareDevicePropToConstantExpression.
    internal class Cloner
    {
        static CompareDevicePropToConstantExpression CloneCompareConstExpressionForDevice(int deviceId, CompareDevicePropToConstantExpression baseCompareExpression)
        {
            // A comparison already bound to a device keeps its own id, and only an unbound one
            // (null deviceId) takes the id passed in. For example, cloning with 12 an expression
            // whose deviceId is 5 yields a copy with 5.
            if (baseCompareExpression.deviceId != null)
                deviceId = (int)baseCompareExpression.deviceId;
            var expr = new CompareDevicePropToConstantExpression(deviceId, baseCompareExpression.propertyId, baseCompareExpression.comparison, baseCompareExpression.value, baseCompareExpression.dataType); 
            return expr;
        }
        static CompareDevicePropToPropExpression CloneComparePropExpressionForDevice(int deviceId, CompareDevicePropToPropExpression baseCompareExpression)
        {
            if (baseCompareExpression.deviceId != null)
                deviceId = (int)baseCompareExpression.deviceId;
            var expr = new CompareDevicePropToPropExpression(deviceId, baseCompareExpression.property1Id, baseCompareExpression.comparison, baseCompareExpression.property2Id, baseCompareExpression.dataType);
            return expr;
        }
        /// <summary>
        /// Builds a new LogicExpression with the same operation and a cloned copy of each part in
        /// the same order, so evaluation order and short-circuiting match the base expression.
        /// </summary>
        public static LogicExpression CloneLogicExpressionForDevice(int deviceId, LogicExpression baseLogicExpression)
        {
            var clonedLogicExpression = new LogicExpression(baseLogicExpression.operation);
            foreach (var part in baseLogicExpression.parts)
            {
                clonedLogicExpression.parts.Add(CloneUnknownExpressionForDevice(deviceId, part));
            }

            return clonedLogicExpression;
        }
        static ValidTimeExpression CloneValidTimeExpression(ValidTimeExpression baseValidTimeExpression)
        {
            var expr = new ValidTimeExpression();
            expr.fromTime = baseValidTimeExpression.fromTime;
            expr.toTime = baseValidTimeExpression.toTime;
            expr.fromWeekday = baseValidTimeExpression.fromWeekday;
            expr.toWeekday = baseValidTimeExpression.toWeekday;
            return expr;
        }
        /// <summary>
        /// Any expression type not listed here throws, ListLogicExpression among them, so a
        /// template that contains one cannot be cloned.
        /// </summary>
        static IExpression CloneUnknownExpressionForDevice(int deviceId, IExpression expression)
        {
            IExpression newExpression = null;
            switch (expression)
            {
                case CompareDevicePropToConstantExpression expr:
                    newExpression = CloneCompareConstExpressionForDevice(deviceId, expr);
                    break;
                case LogicExpression expr:
                    newExpression = CloneLogicExpressionForDevice(deviceId, expr);
                    break;
                case CompareDevicePropToPropExpression expr:
                    newExpression = CloneComparePropExpressionForDevice(deviceId, expr);
                    break;
                case ValidTimeExpression expr:
                    newExpression = CloneValidTimeExpression(expr);
                    break;
                default:
                    throw new Exception("Cloning Expression, found unsupported subexpression: " + expression.GetType().ToString());
            }
            return newExpression;
        }
        /// <summary>
        /// The then and else blocks are whole rules and are cloned by recursion with the same
        /// device id. A null condition or action list stays null in the clone rather than becoming
        /// an empty list.
        /// </summary>
        public static Rule CloneRuleForDevice(int deviceId, Rule baseRule)
        {
            var clonedRule = new Rule();
            if (baseRule.conditions != null)
            {
                clonedRule.conditions = new List<ConditionBlock>();
                foreach (var baseCondition in baseRule.conditions)
                {
                    var condition = new ConditionBlock();
                    if (baseCondition.rootExpression != null)
                        condition.rootExpression = CloneUnknownExpressionForDevice(deviceId, baseCondition.rootExpression);
                    if (baseCondition.thenBlock != null)
                        condition.thenBlock = CloneRuleForDevice(deviceId, baseCondition.thenBlock);

                    if (baseCondition.elseBlock != null)
                        condition.elseBlock = CloneRuleForDevice(deviceId, baseCondition.elseBlock);
                    clonedRule.conditions.Add(condition);
                }
            }

            if (baseRule.actionBlocks != null)
            {
                clonedRule.actionBlocks = new List<ActionBlock>();
                foreach (var baseActionBlock in baseRule.actionBlocks)
                {
                    var actionBlock = new ActionBlock();
                    actionBlock.actionName = baseActionBlock.actionName;
                    actionBlock.flow = baseActionBlock.flow;
                    // An action block that names no entities acts on the device being cloned for.
                    // One that does name entities keeps them through AddOther and does not gain
                    // the device.
                    if (baseActionBlock.relevantEntities.IsNothingSpecified())
                    {
                        actionBlock.relevantEntities.AddDevices(deviceId);
                    }
                    else
                    {
                        actionBlock.relevantEntities.AddOther(baseActionBlock.relevantEntities);
                    }

                    actionBlock.transitionState = baseActionBlock.transitionState;
                    if (baseActionBlock.inputs != null)
                    {
                        actionBlock.inputs = new Dictionary<string, ActionInput>();
                        foreach (var kvp in baseActionBlock.inputs)
                        {
                            // Each input is rebuilt with its dictionary key as its Id, so in the
                            // clone the Id always matches the key, even if the base input's Id
                            // differed.
                            actionBlock.inputs.Add(kvp.Key, new ActionInput { Id = kvp.Key, Values = kvp.Value.Values });
                        }
                    }

                    clonedRule.actionBlocks.Add(actionBlock);
                }
            }

            return clonedRule;
        }
    }
}
