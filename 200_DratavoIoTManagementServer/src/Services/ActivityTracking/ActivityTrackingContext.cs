/*
 * Declares two small data holders for rule activity tracking: a value pairing a result callback
 * with an action tracker, and mutable per-target last-known state.
 */
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.IoT.ManagementServer.Services.ActivityTracking
{
    public record struct RuleActionTrackingContext(ActionResultCallback Callback, IActivityAction ActionTracker);

    /// <summary>
    /// Both properties are settable and start at their type defaults until assigned, so
    /// LastKnownInfo is null before the first write.
    /// </summary>
    internal class RuleActivityActionPerTargetInfo
    {
        public ActivityTrackingResultState LastKnownState { get; set; }
        public string LastKnownInfo { get; set; }
    }
}
