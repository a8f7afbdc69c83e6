/*
 * Holds the behaviour shared by plain and TLS device sessions. The concrete session forwards its
 * connect, receive, error and disconnect callbacks here, and each one updates telemetry and
 * metrics. Outgoing text is queued on an unbounded channel and drained by one background loop,
 * which hands it to the concrete session. An optional one-shot timer closes the connection after a
 * period without traffic in either direction.
 */
using System.Net.Sockets;
using System.Threading.Channels;
using Serilog;
using Dratavo.Connect.Simulators.Common;

namespace Dratavo.Connect.Simulators.Tcp.TcpServer
{
    public class BaseDeviceSession
    {
        private readonly IConcreteSession _sessionConcrete;
        /// <summary>
        /// Many callers may enqueue at once, but only SendLoopAsync reads, which keeps messages in
        /// the order they were enqueued.
        /// </summary>
        private readonly Channel<string> _outbound;
        private Task _sending;

        private readonly TimeSpan _idleTimeout;
        private readonly TcpDevicesTeleHub _teleHub;
        private readonly TcpSimulatorMetricsState _metricsState;
        /// <summary>
        /// Stays null when the timeout is zero, and again after DisposeIdleTimer runs; ArmIdleTimer
        /// does nothing while it is null.
        /// </summary>
        private Timer _idleTimer;

        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public event Action<byte[], long, long> Received;

        internal BaseDeviceSession(IConcreteSession sessionConcrete, TimeSpan idleTimeout, TcpDevicesTeleHub teleHub, TcpSimulatorMetricsState metricsState)
        {
            _sessionConcrete = sessionConcrete;
            _idleTimeout = idleTimeout;
            _teleHub = teleHub;
            _metricsState = metricsState;

            _outbound = Channel.CreateUnbounded<string>(new UnboundedChannelOptions
            {
                SingleReader = true,
                SingleWriter = false
            });

            // The send loop starts when the session object is constructed, before any connection
            // exists.
            _sending = Task.Run(SendLoopAsync);
        }

        public void OnConnected()
        {
            // The timer must be created before it is armed, otherwise arming has nothing to act
            // on.
            ConfigureIdleTimer();
            ArmIdleTimer();
            _teleHub.OnConnectionOpened();
            _metricsState.AddActiveConnection();
        }

        public void OnDisconnected()
        {
            DisposeIdleTimer();
            _teleHub.OnConnectionClosed();
            _metricsState.RemoveActiveConnection();
        }

        public void OnReceived(byte[] buffer, long offset, long size)
        {
            // Each receive restarts the idle countdown. With a 30 s timeout, traffic at 0 s and at
            // 20 s moves the disconnect to 50 s.
            ArmIdleTimer();
            Received?.Invoke(buffer, offset, size);
            _teleHub.OnRequestReceived();
            _metricsState.AddBytesReceived(size);
        }

        public void OnError(SocketError error)
        {
            _teleHub.OnError();
            Log.Debug("Socket error in TCP device session: {Error}", error);
        }

        public void EnqueueForSend(string text)
        {
            // Sending also counts as activity and restarts the idle countdown.
            ArmIdleTimer();

            _outbound.Writer.WriteAsync(text);
            _teleHub.OnResponseSent();
            // Adds the string's character count to the sent total.
            _metricsState.AddBytesSent(text.Length);
        }

        private async Task SendLoopAsync()
        {
            try
            {
                await foreach (var msg in _outbound.Reader.ReadAllAsync())
                {
                    // SendAsync returns false while the session cannot take the data; the loop
                    // yields and retries the same message so none is skipped while connected,
                    // and drops it once the session has disconnected.
                    while (!_sessionConcrete.SendAsync(msg))
                    {
                        // Leaving the retry loop here drops the message, and the outer loop then
                        // moves on to the next one.
                        if (!_sessionConcrete.IsConnected)
                        {
                            break;
                        }
                        await Task.Yield();
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Log.Error(ex, "Error sending TCP message");
            }
        }

        private void ConfigureIdleTimer()
        {
            // A zero timeout means no timer is created, so idle sessions are never closed.
            if (_idleTimeout == TimeSpan.Zero)
            {
                return;
            }

            // The timer is created dormant, with infinite due time and period; only ArmIdleTimer
            // starts it. Its callback receives the session as state and disconnects it if it is
            // still connected.
            _idleTimer = new Timer(
                state =>
                {
                    var session = (IConcreteSession)state;

                    if (session.IsConnected)
                    {
                        session.Disconnect();
                    }
                },
                _sessionConcrete,
                Timeout.InfiniteTimeSpan,
                Timeout.InfiniteTimeSpan);
        }

        private void DisposeIdleTimer()
        {
            // The atomic swap lets exactly one caller take and dispose the timer, even if disposal
            // is reached twice.
            var timer = Interlocked.Exchange(ref _idleTimer, null);

            if (timer != null)
            {
                try
                {
                    timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                }
                catch
                {
                    // Ignore errors during disposal
                }
                timer.Dispose();
            }
        }

        private void ArmIdleTimer()
        {
            // Sets a single due time and no period, so each call replaces any pending countdown
            // and the timer fires at most once per arming.
            _idleTimer?.Change(_idleTimeout, Timeout.InfiniteTimeSpan);
        }
    }

}
