/*
 * Tracks repeated rule activity on devices. One call returns which of a rule's affected devices
 * are at a repeat limit, and the other records failed activity for a set of device tracking ids.
 */
using System.Collections.Generic;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Rules.Engine2;
using Dratavo.IoT.ManagementServer.Services.ActivityTracking;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    /// <summary>
    /// Implementation needs to be thread safe
    /// </summary>
    public interface IDeviceActivityRepeatsService
    {
        /// <summary>
        /// The initiator is passed by ref, so the implementation may replace the caller's value.
        /// </summary>
        List<int> AnalyzeRuleGetDevicesAtRepeatLimit(
            ref RuleRunInitiator initiator,
            int ruleId,
            IReadOnlyCollection<int> affectedDevices
        );

        /// <summary>
        /// Takes the rule activity tracker and the activity context along with the rule id, the
        /// tracking ids and the initiator.
        /// </summary>
        void TrackActivityFailedForDevices(
            RuleActivityTrackingHelper ruleActivityTracker,
            IActivityContext activityContext,
            int ruleId,
            IReadOnlyCollection<int> deviceTrackingIds,
            RuleRunInitiator initiator
        );
    }
}
