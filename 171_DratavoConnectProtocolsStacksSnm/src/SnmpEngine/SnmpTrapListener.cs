using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Channels;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.SnmpEngine
{
    /// <summary>
    /// Owns one bound UDP socket. Start binds it, StartListeningAsync loops on receive, and Stop
    /// closes the socket to end that loop.
    /// </summary>
    public class SnmpTrapListener : IDisposable
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);
        
        // Resource protection
        private readonly object sync = new();
        
        public SnmpTrapListener(EndPoint endpoint, ChannelWriter<(IPEndPoint, byte [ ])> incomingMessageWriter)
        {
            Endpoint = endpoint;
            IncomingMessageQueueWriter = incomingMessageWriter;
        }

        public bool IsStarted { get; private set; }

        #region Properties
        private ChannelWriter<(IPEndPoint, byte[] )> IncomingMessageQueueWriter { get; }

        private EndPoint Endpoint { get; set; }

        // Listening socket
        private Socket? Socket { get; set; }

        // For stopping this listener in app
        private CancellationTokenSource? ListenerCts { get; set; }

        // Packet buffer
        private Memory<byte> ReceiveBuffer { get; set; }

        private EndPoint ReceiveEndpoint { get; set; }

        #endregion Properties

        #region Public functions

        /// <summary>
        /// Binding happens here, not in the receive loop, so a port conflict throws to the caller
        /// of Start.
        /// </summary>
        public void Start()
        {
            // Don't lock along the whole listener loop
            lock (sync)
            {
                if (IsStarted)
                    return;

                Socket = new Socket(
                    Endpoint.AddressFamily,
                    SocketType.Dgram,
                    ProtocolType.Udp
                );

                // Don't allow other sockets to bind to the same address and port
                Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, true);
                // For the socket to accept IPv4 connections, consider using dual-mode sockets.
                // For more information, see the Socket.DualMode property.
                if (Socket.AddressFamily == AddressFamily.InterNetworkV6)
                    Socket.DualMode = true;

                Socket.Bind(Endpoint);
                // The endpoint is replaced by the actual bound one, so that port 0 resolves to the
                // port the system chose.
                Endpoint = Socket.LocalEndPoint!;

                // Allocate a pinned buffer with the size of the socket's receive buffer
                var buffer = GC.AllocateArray<byte>(Socket.ReceiveBufferSize, pinned: true);
                ReceiveBuffer = buffer.AsMemory();
                // This is only a placeholder for ReceiveFromAsync. The real sender comes back in
                // result.RemoteEndPoint.
                ReceiveEndpoint = new IPEndPoint(
                    Endpoint.AddressFamily == AddressFamily.InterNetworkV6
                        ? IPAddress.IPv6Any
                        : IPAddress.Any,
                    0
                );

                IsStarted = true;

                Log.Debug($"SNMP Trap listener is bind to {Endpoint}.");
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                if (IsStarted == false)
                    return;

                try
                {
                    // ListenerCts is created in StartListeningAsync, so it is null if Stop runs
                    // before the loop starts.
                    ListenerCts?.Cancel();
                    ListenerCts?.Dispose();

                    // Closing the socket is what ends a pending ReceiveFromAsync. Cancelling the
                    // token alone does not, because no token is passed to the receive.
                    try
                    {
                        Socket?.Shutdown(SocketShutdown.Both);
                    }
                    // An unconnected UDP socket reports that it is not connected; it is closed anyway.
                    catch (SocketException)
                    {
                    }
                    Socket?.Close();
                }
                // Exception might happen when we're closing the inner socket, while requests are being sent.
                // We might suppress the exception when closing the whole listener.
                catch (ObjectDisposedException)
                {
                }

                IsStarted = false;

                Log.Info($"Stopped trap listener on {Endpoint}");
            }
        }

        /// <summary>
        /// This returns at once unless Start has already run. The loop continues until Stop cancels
        /// ListenerCts.
        /// </summary>
        public async Task StartListeningAsync()
        {
            if (IsStarted == false)
                return;

            Log.Info($"Started trap listener on {Endpoint}");

            ListenerCts = new CancellationTokenSource();
            var token = ListenerCts.Token;
            while (token.IsCancellationRequested == false)
            {
                try
                {
                    // Suppress the possible NRE
                    var result =
                        await Socket!.ReceiveFromAsync(ReceiveBuffer, SocketFlags.None, ReceiveEndpoint)
                            .ConfigureAwait(false);

                    // Zero-length datagrams are skipped.
                    if (result.ReceivedBytes > 0)
                    {
                        // The queue takes a byte[] buffer, copy the received bytes here...
                        var buffer = ReceiveBuffer[..result.ReceivedBytes].ToArray();

                        await IncomingMessageQueueWriter
                            .WriteAsync(
                                (
                                    (IPEndPoint)result.RemoteEndPoint,
                                    buffer
                                )
                            ).ConfigureAwait(false);
                    }
                }
                // Suppress the exception when it's triggered by stop
                catch (ObjectDisposedException)
                {
                }
                // A receive pending when Stop closes the socket ends as aborted.
                catch (SocketException) when (token.IsCancellationRequested)
                {
                }
            }
        }

        /// <summary>
        /// Dispose only stops the listener, and it can be called more than once.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            Stop();

            GC.SuppressFinalize(this);
        }
        #endregion Public functions
    }
}
