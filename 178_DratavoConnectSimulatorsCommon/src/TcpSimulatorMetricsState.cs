/*
 * Thread-safe counters for TCP simulator traffic: active connections, total bytes received and
 * total bytes sent. Every update and read goes through Interlocked, so concurrent handlers can
 * share one instance without locks.
 */
using System.Threading;

namespace Dratavo.Connect.Simulators.Common
{
    public class TcpSimulatorMetricsState
    {
        private long activeConnectionsCount;
        /// <summary>
        /// Interlocked.Read ensures a 64-bit value is read whole, even on 32-bit platforms.
        /// </summary>
        public long ActiveConnectionsCount => Interlocked.Read(ref activeConnectionsCount);
        private long totalBytesReceived;
        public long TotalBytesReceived => Interlocked.Read(ref totalBytesReceived);
        private long totalBytesSent;
        public long TotalBytesSent => Interlocked.Read(ref totalBytesSent);
        public void AddActiveConnection()
        {
            Interlocked.Increment(ref activeConnectionsCount);
        }

        public void RemoveActiveConnection()
        {
            // No floor is applied, so calling this more often than AddActiveConnection makes the
            // count negative.
            Interlocked.Decrement(ref activeConnectionsCount);
        }

        public void AddBytesReceived(long value)
        {
            // The value is added unchecked, so a negative argument lowers the total.
            Interlocked.Add(ref totalBytesReceived, value);
        }

        public void AddBytesSent(long value)
        {
            Interlocked.Add(ref totalBytesSent, value);
        }
    }
}
