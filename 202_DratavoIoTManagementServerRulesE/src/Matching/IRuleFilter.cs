/*
 * Declares the filter that takes device state updates and events with type and group ids, builds
 * entries for a rule entity and context, deletes rules, and prunes devices, types and groups by
 * id. It exposes the helpers properties use, and RuleDeletionEvent is what every property
 * subscribes to on construction.
 */
using Dratavo.IoT.ManagementServer.Rules.Context;
using Dratavo.IoT.ManagementServer.Rules.Grammar;
using Dratavo.IoT.ProtocolDefinitions.Models.State;
using System;

namespace Dratavo.IoT.ManagementServer.Rules.Engine.Matching
{
    using Dratavo.IoT.ManagementServer.Rules.Engine.Helpers;

    public interface IRuleFilter
    {
        event EventHandler<RuleDeletionEventArgs> RuleDeletionEvent;
        IRuleEvaluationHelper RuleEvaluationHelper { get; }
        IRuleValidationHelper RuleValidationHelper { get; }
        void CreateRuleFilter(IRuleEntity ruleEntity,
            IManagementRuleContext ruleContext);
        void IncomingStateUpdate(int deviceId, int[] typeIds, int[] groupIds, StateLite updateState,
            StateLite fullState);
        void DeleteRule(int ruleId);
        void PruneDevice(int id);
        void PruneDeviceType(int id);
        void PruneDeviceGroup(int id);
        void IncomingEvent(int deviceId, int[] typeIds, int[] groupIds, string @event);
    }
}
