using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Persistence;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2
{
    /// <summary>
    /// Runs a nested rule once per device that passes the EACH filter, keeping a separate cloned
    /// rule per device so each device carries its own transition state between runs.
    /// </summary>
    internal class EachBlock
    {
        public RelevantEntities relevantEntities = new RelevantEntities();
        public Rule ruleBlock;
        /// <summary>
        ///     Keep dictionary of devices to rules. A relevant device rule will be created each time.
        ///     This allows for each rule evaluation to keep track of device-property state as the rule runs
        ///     e.g.
        ///     EACH users USERS // for each user sync transition state
        ///     IF EQUALS ( users.Username "?" ) // the username will be stored in order to detect change in username
        /// </summary>
        private readonly Dictionary<int, Rule> deviceToRule = new();

        /// <summary>
        /// Only devices in the filter's device id list are visited when that list is non-empty;
        /// otherwise every cached device is tested.
        /// </summary>
        public void EvaluateEach(RuleEvalContext rec, RuleDebug ruleDebug, bool parentIsTrue)
        {
            // Declared outside the local function so the closure reuses the same variables on
            // every device.
            Rule itemRule = null;
            EachDebug eachDebug = null;

            void RunIndividualAutomationRuleForDevice(int deviceId)
            {
                if (TestDeviceApplies(deviceId, rec))
                {
                    // Reassigns the captured ruleDebug, so each device's evaluation writes into
                    // its own debug node under the EACH node. Stays null when debugging is off.
                    ruleDebug = eachDebug?.AddRule(deviceId);
                    // A device's clone is created once and reused, so its action transition states
                    // carry over from one evaluation to the next.
                    if (deviceToRule.ContainsKey(deviceId))
                        itemRule = deviceToRule[deviceId];
                    else
                    {
                        itemRule = Cloner.CloneRuleForDevice(deviceId, ruleBlock);
                        deviceToRule[deviceId] = itemRule;
                    }

                    // An exception for one device is recorded as a note and the loop moves on to
                    // the next device.
                    try
                    {
                        itemRule.EvaluateRule(rec, ruleDebug, parentIsTrue);
                    }
                    catch (Exception e)
                    {
                        rec.AppendNote(e.Message);
                        if (ruleDebug != null)
                        {
                            // Any partial debug output for the failed device is cleared and
                            // replaced by the warning.
                            ruleDebug.Clear();
                            ruleDebug.note = "[WARN] " + e.Message;
                        }
                    }
                }
            }

            // Must run before the device loop, since AddRule is called on eachDebug inside it.
            if (ruleDebug != null) eachDebug = ruleDebug.AddEach(relevantEntities.ToString());

            //
            // When device ids are supplied in the filter, we only want check for those devices.
            //
            if (rec.ruleFilters.deviceIds.Count > 0)
                foreach (var deviceId in rec.ruleFilters.deviceIds)
                    RunIndividualAutomationRuleForDevice(deviceId);
            else
                foreach (var deviceId in rec.cacheManager.GetCacheManagerDevice().GetAllDeviceIds())
                    RunIndividualAutomationRuleForDevice(deviceId);
        }

        /// <summary>
        /// Saves one state entry per device that has a clone, keyed by device id. Devices never
        /// evaluated have no entry.
        /// </summary>
        public void GetTransitionState(EachState eachState)
        {
            foreach (var pair in deviceToRule)
            {
                var ruleState = new RuleTransitionState();
                eachState.deviceIdToRuleState[pair.Key] = ruleState;
                pair.Value.GetTransitionState(ruleState);
            }
        }

        /// <summary>
        /// Devices found in the saved state get a clone, created here if none exists yet, before
        /// their state is applied.
        /// </summary>
        public void SetTransitionState(EachState eachState)
        {
            // Look up the dictionary of devices to rules and re-create.
            // If there are missing devices from the state description the fact that these are missing
            // will be adequately dealt with.

            foreach (var pair in eachState.deviceIdToRuleState)
            {
                var deviceId = pair.Key;
                Rule itemRule;
                if (deviceToRule.ContainsKey(deviceId))
                    itemRule = deviceToRule[deviceId];
                else
                {
                    itemRule = Cloner.CloneRuleForDevice(deviceId, ruleBlock);
                    deviceToRule[deviceId] = itemRule;
                }

                itemRule.SetTransitionState(pair.Value);
            }
        }

        /// <summary>
        /// The out values from TestDevice are not used; only the yes/no result counts.
        /// </summary>
        private bool TestDeviceApplies(int deviceId, RuleEvalContext rec)
        {
            int? propertyTypeId;
            int? typeGroupId;
            return rec.cacheManager.GetTypeGroupTreeLookup()
                .TestDevice(deviceId, relevantEntities.deviceIds, relevantEntities.deviceTypeIdToGroupIds, rec.cacheManager, out propertyTypeId, out typeGroupId);
        }

        /// <summary>
        /// Checks the template rule, not the per-device clones, which are built from it.
        /// </summary>
        public bool UsesProperty(string propertyId)
        {
            return ruleBlock.UsesProperty(propertyId);
        }

        public bool UsesPropertyInConditions(string propertyId)
        {
            return ruleBlock.UsesPropertyInConditions(propertyId);
        }

        public string ToString(int indentLevel = 0)
        {
            return Str.makeTab(indentLevel) + "EACH " + relevantEntities + Environment.NewLine
                + ruleBlock.ToString(indentLevel + 1);
        }
    }
}
