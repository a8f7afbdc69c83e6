/*
 * Holds the latest result state and optional info text recorded for one target of a rule activity
 * action.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking
{
    internal class RuleActivityActionPerTargetInfo
    {
        public ActivityTrackingResultState LastKnownState 
        { 
            get; 
            set; 
        }
        /// <summary>
        /// Nullable, so a target can have a state without any accompanying info text.
        /// </summary>
        public string? LastKnownInfo 
        { 
            get; 
            set; 
        }
    }
}
