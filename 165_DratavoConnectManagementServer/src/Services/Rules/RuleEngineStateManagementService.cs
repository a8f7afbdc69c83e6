/*
 * Turns device activity into rule runs: each public method builds a RuleFilters value that scopes
 * the run to the affected device and records why the run started, then awaits
 * RulesService2.RunRulesAsync. State updates pass along the changed property names and the rule
 * and chain that caused them. Newly found devices go through a per-device event path that also
 * matches rules defined for parent device types.
 */
using Asp.Versioning;
using Microsoft.FeatureManagement;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Dratavo.Connect.ManagementServer.Rules;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Outputs;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.SemanticEngine.Models;
using Dratavo.Connect.SemanticEngine.Parser;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Rules
{
    public class RuleEngineStateManagementService(IRulesService2 rulesService2, ISemanticEngineService semanticEngineService, IDeviceTypesInMemoryService deviceTypesInMemoryService, IDeviceApprovalService deviceApprovalService) : IRuleEngineStateManagementService, IDisposable
    {
        /// <summary>
        /// One static logger shared by all instances, tagged with this class through reflection on
        /// the declaring type.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private IRulesService2 RulesService2 { get; } = rulesService2;
        private ISemanticEngineService SemanticEngineService { get; } = semanticEngineService;
        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; } = deviceTypesInMemoryService;
        private IDeviceApprovalService DeviceApprovalService { get; } = deviceApprovalService;

        public void Run()
        {
        }

        public void Dispose()
        {
        }


        #region Logic for Rule Evaluation 
        /// <summary>
        /// Evaluates rule(s) on a device after a successful state update
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="deviceName"></param>
        /// <param name="actionResponse"></param>
        /// <param name="updatedStateLite"></param>
        /// <param name="changedProperties"></param>
        /// <returns></returns>
        public async Task IncomingStateUpdateAsync(int deviceId, string deviceName, ActionResponse actionResponse, StateLite updatedStateLite, HashSet<string> changedProperties = null)
        {
            // With no action response there is nothing to judge success by, so no rules run.
            if (actionResponse == null)
            {
                return;
            }

            // Rules run only when the update at least partly succeeded and the new state carries
            // one or more properties; failed updates and empty states trigger nothing.
            if ((actionResponse.Success || actionResponse.PartialSuccess) && updatedStateLite != null
                    && updatedStateLite.Properties.Any())
            {
                // The run is limited to this one device, and changedProperties is passed on as
                // given, so it stays null when the caller omits it.
                RuleFilters ruleFilters = new RuleFilters()
                {
                    deviceIds = [deviceId],
                    changedProperties = changedProperties,
                };
                // For ExecutedRuleActions (RuleAction_StopFurtherExecution, RuleAction_StopMatchingExecution, RuleAction_Execute_Actions), we need to set the current chain id to skip further rules in the chain or evaluate further rules in the chain
                string ruleName = actionResponse.ActionTrackingInfo?.RuleId is not null ? RulesService2.GetRuleInfo(actionResponse.ActionTrackingInfo.RuleId.Value).name : null;
                // When the update came from a rule action, the initiator records that rule's id
                // and name and its chain id; with no tracking info all three are null and the run
                // is treated as a fresh state update.
                ruleFilters.initiator = new RuleRunInitiator(
                    RunRuleReason.IncomingStateUpdate,
                    actionResponse.ActionTrackingInfo?.RuleId,
                    ruleName,
                    actionResponse.ActionTrackingInfo?.ChainId
                );
                // Awaited, so the caller does not continue until the triggered rules have
                // finished.
                await RulesService2.RunRulesAsync(ruleFilters);
            }
        }

        #endregion


        #region NewDevices

        /// <summary>
        /// Runs enrollment rules for newly found devices
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="ruleEvalTrigger"></param>
        public async Task NewDevicesFoundAsync(IEnumerable<(int deviceId, int deviceType)> devices, RuleEvalTrigger ruleEvalTrigger)
        {
            // Found devices reuse the generic event path, with the OnDeviceFound enum name as the
            // event id.
            await IncomingEventForMultipleDevicesAsync(
                devices,
                EnrollmentRuleTriggerType.OnDeviceFound.ToString(),
                ruleEvalTrigger
            );
        }
        /// <summary>
        /// Runs the rules of the given event for each device in the list.
        /// </summary>
        private async Task IncomingEventForMultipleDevicesAsync(IEnumerable<(int deviceId, int deviceType)> devices, string @event, RuleEvalTrigger ruleEvalTrigger)
        {
            // Materialised to test for emptiness; a null or empty device collection runs no rules
            // at all.
            var devicesList = devices?.ToList();
            if (devicesList == null || devicesList.Count == 0)
            {
                return;
            }
            // Devices are handled one at a time, each awaited before the next starts.
            foreach (var device in devices)
            {
                // deviceTypeId holds the device's own type followed by its parent types, so rules
                // written for an ancestor type also match, while eventDeviceTypeIds keeps only the
                // exact type. For example, type 7 whose parents come back as 3 and 1 gives
                // deviceTypeId [7, 3, 1] and eventDeviceTypeIds [7].
                RuleFilters ruleFilters = new()
                {
                    eventId = @event,
                    eventDeviceTypeIds = [device.deviceType],
                    deviceIds = [device.deviceId],
                    deviceTypeId = [device.deviceType, .. DeviceTypesInMemoryService.GetParentTypeIds(device.deviceType)],
                    ruleEvalTrigger = ruleEvalTrigger,
                    initiator = new RuleRunInitiator(RunRuleReason.IncomingEvent, null)
                };
                await RulesService2.RunRulesAsync(ruleFilters);
            }
        }
        #endregion


    }
}
