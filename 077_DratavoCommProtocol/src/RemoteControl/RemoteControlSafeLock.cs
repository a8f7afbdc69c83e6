using System;
using System.Linq;
using System.Threading;

namespace Dratavo.Comm.Protocol.RemoteControl
{
    /// <summary>
    /// Provides a lock construct that ensures the connection lock is release while processing a remote control message.
    /// This prevents a stall when the consumer of the message attempts to send another remote control message in response.
    /// </summary>
    public ref struct RemoteControlSafeLock
    {
        private readonly int tid;
        private readonly IConnection connection;
        private int count;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="connection">Connection object</param>
        public RemoteControlSafeLock(IConnection connection)
        {
            count = 0;
            // The thread is recorded because Monitor ownership belongs to a thread; re-entering on
            // another thread would give that thread the lock.
            tid = Environment.CurrentManagedThreadId;
            this.connection = connection;
            // A monitor can be entered more than once by the same thread, so it is left until this
            // thread no longer holds it, and the count is kept so the same depth can be restored.
            while (Monitor.IsEntered(this.connection.SyncRoot))
            {
                Monitor.Exit(this.connection.SyncRoot);
                count++;
            }
        }

        public void Restore()
        {
            if (Environment.CurrentManagedThreadId != tid)
            {
                throw new InvalidOperationException($"RemoteControlSafeLock is called from different threads for connection {this.connection}");
            }
            // Count ends below zero, so a second Restore or Dispose does not enter the lock again.
            while (count-- > 0)
            {
                Monitor.Enter(this.connection.SyncRoot);
            }
        }

        public void Dispose()
        {
            Restore();
        }
    }
}
