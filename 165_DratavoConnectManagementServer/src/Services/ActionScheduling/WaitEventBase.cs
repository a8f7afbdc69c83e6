using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Base class for all types of wait event classes providing synchronization for queues.
    /// </summary>
    public abstract class WaitEventBase
    {
        /// <summary>
        /// Returns a wait task which is associated with the event.
        /// </summary>
        /// <returns>Wait task.</returns>
        public abstract Task WaitAsync();
    }
}
