/*
 * Wraps an activity action with its timing and a tracing activity. Callers mark the first start
 * with SetStartTimeIfRequired and report each finished execution through
 * UpdateEndTimeWhenExecutionIsCompleted. Finally they call Dispose, which writes the last end
 * time, execution count and summed duration as tags on the tracing activity and then closes it.
 */
using Dratavo.Connect.Common.Telemetry;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking
{
    /// <summary>
    /// Wrapper around <see cref="IActivityAction"/> with additional information and logic
    /// </summary>
    internal class ActivityActionInfoContainer : IDisposable
    {
        public string Key
        {
            get;
        }
        public IActivityAction Action
        {
            get;
        }
        public DateTimeOffset? StartTime
        {
            get;
            private set;
        }
        public DateTimeOffset? EndTime
        {
            get;
            private set;
        }
        private long SpentByExecutionsTotalMs = 0;
        private ITracingActivity activityActionTracing;
        private int executionCount = 0;

        public ActivityActionInfoContainer(string key, IActivityAction action, ITracingActivity activityActionTracing)
        {
            this.Key = key;
            Action = action;
            this.activityActionTracing = activityActionTracing;
        }

        /// <summary>
        /// Only the first call records the current UTC time and returns it. Later calls leave
        /// StartTime unchanged and return null, so a non-null result tells the caller this was the
        /// first start.
        /// </summary>
        public DateTimeOffset? SetStartTimeIfRequired()
        {
            if (this.StartTime == null)
            {
                var now = DateTimeOffset.UtcNow;
                this.StartTime = now;
                return now;
            }
            return null;
        }

        /// <summary>
        /// Every call counts an execution and moves EndTime to now, but only positive durations are
        /// added to the total. Example: values 40, 0 and 25 give a count of 3 and a total of 65.
        /// </summary>
        public void UpdateEndTimeWhenExecutionIsCompleted(long spentTimeByExecution)
        {
            this.EndTime = DateTimeOffset.UtcNow;
            executionCount++;

            if (spentTimeByExecution > 0)
            {
                SpentByExecutionsTotalMs += spentTimeByExecution;
            }
        }

        /// <summary>
        /// Clearing the field after disposal makes any later Dispose call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (activityActionTracing != null)
            {
                activityActionTracing.AddTag("LastExecDone", this.EndTime);
                activityActionTracing.AddTag("ExecutionsCount", this.executionCount);
                activityActionTracing.AddTag("AggregatedTimeSpentMs", SpentByExecutionsTotalMs);
                activityActionTracing.Dispose();
                activityActionTracing = null;
            }
        }
    }
}
