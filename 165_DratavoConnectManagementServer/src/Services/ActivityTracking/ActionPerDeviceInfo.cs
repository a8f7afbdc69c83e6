/*
 * Holds an activity-tracking result state together with a start time in milliseconds. Both are set
 * by the constructor and can be changed afterwards through public setters.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking
{
    public class ActionPerDeviceInfo
    {
        public ActivityTrackingResultState ResultState
        {
            get; set;
        }
        public long StartedAtMs
        {
            get; set;
        }

        public ActionPerDeviceInfo(ActivityTrackingResultState resultState, long startedAtMs)
        {
            ResultState = resultState;
            StartedAtMs = startedAtMs;
        }
    }
}
