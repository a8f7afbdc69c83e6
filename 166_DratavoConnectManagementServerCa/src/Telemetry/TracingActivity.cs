/*
 * Wraps an Activity that may be null, passing tags, the skip flag and disposal on to it, and doing
 * nothing when it is absent.
 */
using System.Diagnostics;

namespace Dratavo.Connect.Common.Telemetry
{
    public class TracingActivity : ITracingActivity
    {
        private Activity activity;

        public TracingActivity(Activity activity)
        {
            this.activity = activity;
        }

        public void AddTag(string id, object val)
        {
            // Tags are dropped without error when the wrapped activity is null.
            activity?.AddTag(id ,val);
        }

        /// <summary>
        /// Marks the activity with flag value 13 so that TracesLogWriterProcessor skips it.
        /// </summary>
        public void SetUseless()
        {
            if(activity != null)
                activity.ActivityTraceFlags = (ActivityTraceFlags)13;
        }

        public void Dispose()
        {
            activity?.Dispose();
        }
    }
}
