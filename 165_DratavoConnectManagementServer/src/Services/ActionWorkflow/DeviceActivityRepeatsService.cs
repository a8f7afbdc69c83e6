/*
 * Detects devices that have reached the rule re-run limit and reports them as failed.
 * AnalyzeRuleGetDevicesAtRepeatLimit checks only the run reasons listed in CheckRuleRepeatReasons
 * and returns an empty list for any other reason. It ensures the initiator carries a chain id,
 * then records the activity in the shared repeat cache, which returns the devices at the limit.
 * TrackActivityFailedForDevices then logs those devices and marks them failed with the
 * LoopDetected code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public class DeviceActivityRepeatsService(ICacheManager cacheManager) : IDeviceActivityRepeatsService
{
    private static readonly ILogger Log = Serilog.Log.ForContext<DeviceActivityRepeatsService>();

    /// <summary>
    /// Keys decide which run reasons are limit-checked; values are the readable trigger text used
    /// in failure messages.
    /// </summary>
    private static readonly Dictionary<RunRuleReason, string> CheckRuleRepeatReasons = new()
    {
        { RunRuleReason.IncomingStateUpdate, "incoming device state update" },
        { RunRuleReason.GroupMapping, "auto group mapping" },
        { RunRuleReason.ComplianceStatusUpdated, "compliance status update" },
        { RunRuleReason.SetStatusActionFired, "set status action" },
    };

    public List<int> AnalyzeRuleGetDevicesAtRepeatLimit(
        ref RuleRunInitiator initiator,
        int ruleId,
        IReadOnlyCollection<int> affectedDevices)
    {
        // Automatic checks need to be executed for these run reasons only
        if (!CheckRuleRepeatReasons.ContainsKey(initiator.RunReason))
        {
            // Other run reasons are never limited, so no device is reported.
            return [];
        }

        var cacheDeviceRepeats = cacheManager.GetCacheDeviceActivityRepeats();

        // Clarifying info for a central cached service to manage rule re-execution limits
        var initiatorType = initiator.RunReason == RunRuleReason.GroupMapping
            ? DeviceActivityInitiatorType.GroupMapping
            : DeviceActivityInitiatorType.Rule;
        // initiator is passed by ref, so a newly assigned chain id is written back and the
        // caller's later runs share the same chain.
        if (initiator.ChainId == null)
        {
            initiator = initiator with { ChainId = cacheDeviceRepeats.GetChainId() };
        }

        var deviceActivity = new DeviceActivityCacheItem(
            initiator.Id,
            initiator.ChainId,
            initiatorType,
            ruleId);

        // The cache decides which of affectedDevices are at the limit; the returned ids are those
        // to skip.
        return cacheDeviceRepeats.OnDeviceActivity(affectedDevices, deviceActivity);
    }

    public void TrackActivityFailedForDevices(
        RuleActivityTrackingHelper ruleActivityTracker,
        IActivityContext activityContext,
        int ruleId,
        IReadOnlyCollection<int> deviceTrackingIds,
        RuleRunInitiator initiator)
    {
        // Empty input produces neither a log entry nor tracking updates.
        if (deviceTrackingIds.Count == 0)
        {
            return;
        }

        Log.Warning(
            "Rule:{RuleId} was not started for {Count} devices as they reached the max repeat number for this action. Initiator {RuleRunInitiator}",
            ruleId,
            deviceTrackingIds.Count,
            initiator);

        // reporting a failure for each device that was not run
        var reason = CheckRuleRepeatReasons.GetValueOrDefault(initiator.RunReason, "N/A");
        // Example text: "Not started because the repetition limit of N was reached. Execution was
        // triggered by auto group mapping from rule X".
        var info = $"Not started because the repetition limit of {MSParameterInfo.RuleRepeatsLimit} was reached. Execution was triggered by {reason}";
        if (initiator.Name != null)
        {
            info += " from rule " + initiator.Name;
        }

        ruleActivityTracker.ProcessFailedDevices(
            activityContext,
            deviceTrackingIds,
            info,
            ActivityTrackingResultCode.LoopDetected);
    }
}
