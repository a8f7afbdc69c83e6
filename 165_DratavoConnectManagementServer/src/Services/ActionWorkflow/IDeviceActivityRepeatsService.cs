/*
 * Repeat-limit tracking for rule runs. One method returns the ids at the repeat limit from the
 * affected devices and can reassign the initiator, which is passed by ref. The other records
 * failed activity for the given device tracking ids.
 */
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.ActivityTracking;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public interface IDeviceActivityRepeatsService
{
    List<int> AnalyzeRuleGetDevicesAtRepeatLimit(ref RuleRunInitiator initiator, int ruleId, IReadOnlyCollection<int> affectedDevices);

    void TrackActivityFailedForDevices(RuleActivityTrackingHelper ruleActivityTracker, IActivityContext activityContext, int ruleId, IReadOnlyCollection<int> deviceTrackingIds, RuleRunInitiator initiator);
}
