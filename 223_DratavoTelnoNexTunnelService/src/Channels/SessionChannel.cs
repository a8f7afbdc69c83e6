using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.TunnelService.Channels
{
    /// <summary>
    /// Base of the tunnel channels: one end of a session, opened with ConnectAsync and fed with
    /// ReadAsync/WriteAsync. Waits end on the session timeout, or when the channel is disposed.
    /// </summary>
    internal abstract class SessionChannel : IDisposable
    {
        private const int SessionTimeout = 10000;

        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public string SessionId { get; set; }

        public abstract bool IsConnected { get; }

        public abstract Task ConnectAsync();

        public abstract void Close();

        public abstract Task<int> ReadAsync(byte[] buffer, int offset, int count);

        public abstract Task WriteAsync(byte[] buffer, int offset, int count);

        protected Task TimeoutWait(Task task) => task.TimeoutWait(SessionTimeout, _cancellation.Token);

        protected Task<T> TimeoutWait<T>(Task<T> task) => task.TimeoutWait(SessionTimeout, _cancellation.Token);

        protected Task<T> WithCancellation<T>(Task<T> task) => task.WithCancellation(_cancellation.Token);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cancellation.Cancel();
                Close();
            }
        }
    }
}
