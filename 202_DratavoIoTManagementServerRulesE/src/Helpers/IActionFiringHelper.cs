/*
 * Declares what a rule does when it fires. It can send an action to listed devices, to device
 * types, or to a group narrowed to one type, and it can set a property value on the same three
 * kinds of target. It also records rule state: the last firing, the last transition result, queued
 * updates for device ids and the execution history.
 */
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using System;
using System.Collections.Generic;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ManagementServer.Rules.Engine.Helpers
{
    public interface IActionFiringHelper
    {
        void FireDeviceAction(int ruleId, int[] deviceIds, int? ruleHistoryId, bool collectData, Action action);
        void FireDeviceTypeAction(int ruleId, List<int> deviceTypeIds, int? ruleHistoryId, bool collectData, Action action);
        void FireDeviceGroupAction(int ruleId, int groupId, int deviceTypeId, int? ruleHistoryId, bool collectData, Action action);
        void FireDevicePropertySetter(int ruleId, int[] deviceIds, string property, string value);
        void FireDeviceTypePropertySetter(int ruleId, int deviceTypeId, string property, string value);
        void FireDeviceGroupPropertySetter(int ruleId, int groupId, int deviceTypeId, string property, string value);
        void UpdateRuleLastFired(int ruleId);
        void UpdateRuleLastTransitionLastEval(int ruleId, bool wasTransitionLastEvalTrue);
        void EnqueueRuleUpdate(int ruleId, ISet<int> deviceIds, DateTimeOffset? updateTime);
        RuleHistory LogRuleExecution(int ruleId, int actionCount);
    }
}
