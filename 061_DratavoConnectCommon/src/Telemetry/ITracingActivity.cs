using System;

namespace Dratavo.Connect.Common.Telemetry
{
    /// <summary>
    /// Trace Activity abstraction
    /// </summary>
    public interface ITracingActivity : IDisposable
    {
        /// <summary>
        /// Calling it marks activity as Useless. Useless activities will not be delivered to ManagementServer
        /// Should be using in long-running handlers only: no activity + no other Telemetry - no reason to keep it.
        /// </summary>
        void SetUseless();
        /// <summary>
        /// Sets an arbitrary tag to the activity. 
        /// </summary>
        void AddTag(string id, object val);
    }
}
