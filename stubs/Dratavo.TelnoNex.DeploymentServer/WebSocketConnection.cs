// Stand-in for Dratavo.Comm.WebSocketConnection (a Comm connection over an accepted WebSocket), declared nowhere in 059.
using System;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm
{
    /// <summary>
    /// Binary frames received are gathered and offered to <see cref="IConnection.CustomProtocol"/>, which takes whole
    /// messages and leaves the position unmoved while one is incomplete; unknown data closes the connection.
    /// </summary>
    public class WebSocketConnection : ConnectionBase
    {
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private WebSocket socket;
        private int closed;

        public override ConnectionType ConnectionType => ConnectionType.WebSocket;

        /// <summary>
        /// Runs the connection until the peer closes; <paramref name="onConnected"/> runs before the first receive.
        /// </summary>
        public async Task RunAsync(WebSocket webSocket, EndPoint local, EndPoint remote, Action<WebSocketConnection> onConnected = null)
        {
            socket = webSocket;
            LocalEndPoint = local;
            RemoteEndPoint = remote;
            IsConnected = true;
            onConnected?.Invoke(this);
            CustomProtocol?.OnConnected(this);

            var received = new MemoryStream();
            var buffer = new byte[16 * 1024];
            try
            {
                while (webSocket.State == WebSocketState.Open)
                {
                    var result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    received.Position = received.Length;
                    received.Write(buffer, 0, result.Count);
                    if (!ProcessReceived(received))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is IOException || ex is InvalidDataException || ex is ObjectDisposedException)
            {
                Log.Error($"{this}: {ex.Message}");
            }
            finally
            {
                Close();
            }
        }

        public override async ValueTask SendAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken)
        {
            await sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await socket.SendAsync(buffer, WebSocketMessageType.Binary, true, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                sendLock.Release();
            }
        }

        public override void Close()
        {
            if (Interlocked.Exchange(ref closed, 1) != 0)
            {
                return;
            }
            IsConnected = false;
            try
            {
                if (socket?.State == WebSocketState.Open || socket?.State == WebSocketState.CloseReceived)
                {
                    socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait(1000);
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is AggregateException || ex is ObjectDisposedException)
            {
            }
            socket?.Dispose();
            CustomProtocol?.OnClosed(this);
        }

        private bool ProcessReceived(MemoryStream received)
        {
            received.Position = 0;
            while (received.Position < received.Length && closed == 0)
            {
                long before = received.Position;
                if (CustomProtocol?.Process(this, received) != true)
                {
                    Log.Error($"{this}: unknown data received, closing");
                    return false;
                }
                if (received.Position == before)
                {
                    break;
                }
            }
            var rest = received.ToArray().AsSpan((int)received.Position).ToArray();
            received.SetLength(0);
            received.Write(rest, 0, rest.Length);
            return closed == 0;
        }
    }
}
