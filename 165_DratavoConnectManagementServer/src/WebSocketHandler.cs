/*
 * Wraps one accepted browser WebSocket for a single user and API session.
 * HandleWebsocketConnectionAsync first pushes the API session ID through WebSocketManager. It then
 * loops, receiving frames and answering those that start with "ping" with "pong". The loop ends
 * when the socket leaves the Open state, when the connection drops prematurely, or when Dispose
 * cancels the shared token. Pong replies and SendMessageToBrowserAsync share a one-slot semaphore,
 * so only one send runs on the socket at a time.
 */
using Serilog;
using Dratavo.Connect.ManagementServer.WebEntities;
using System;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer
{
    public class WebSocketHandler : IDisposable
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created with a single slot; a WebSocket allows only one outstanding send, so every send
        /// path must hold this first.
        /// </summary>
        private readonly SemaphoreSlim sendToBrowserLock;
        private readonly byte[] PINGBYTES = Encoding.ASCII.GetBytes("ping");
        private readonly byte[] PONGBYTES = Encoding.ASCII.GetBytes("pong");

        private WebSocket webSocket;

        private int userId;
        private string apiSessionId;
        
        /// <summary>
        /// Cancelled only by Dispose; this aborts a pending receive or send, ends the loop, and
        /// triggers the closing handshake after it.
        /// </summary>
        private CancellationTokenSource cancellationToken;

        public WebSocketHandler(WebSocket webSocket, int userId, string apiSessionId)
        {
            this.webSocket = webSocket;
            this.userId = userId;
            this.apiSessionId = apiSessionId;
            this.cancellationToken = new CancellationTokenSource();
            this.sendToBrowserLock = new SemaphoreSlim(initialCount: 1, maxCount: 1);
        }
        
        /// <summary>
        /// WebSocketManager checks this to prune handlers whose sockets have been aborted.
        /// </summary>
        public bool IsAborted => webSocket.State == WebSocketState.Aborted;
        public override string ToString() => $"User {userId} apiSession {apiSessionId} state {webSocket.State} close status: {webSocket.CloseStatus} close description: {webSocket.CloseStatusDescription} sub {webSocket.SubProtocol}";

        /// <summary>
        /// Listens for messages on the websocket and answers pings with a pong.
        /// </summary>
        public async Task HandleWebsocketConnectionAsync()
        {
            // Sent before the loop starts; SendMessageToUser fans out to every registered handler
            // of this user, including this one, since the manager registers it before calling this
            // method.
            await WebSocketManager
                .SendMessageToUser(
                    new BrowserNotificationMessage
                    {
                        MessageId = BrowserNotificationType.ApiSessionInfo,
                        ApiSessionId = this.apiSessionId
                    },
                    userId)
                .ConfigureAwait(false);

            while (this.webSocket.State == WebSocketState.Open && !cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // A fresh 1024-byte buffer per receive; the receive result is not inspected,
                    // and IsAPing only looks at the buffer's leading bytes. A close frame from the
                    // browser moves State out of Open, which ends the loop.
                    var receivedMessageBytes = new byte[1024];
                    await this.webSocket.ReceiveAsync(new ArraySegment<byte>(receivedMessageBytes), cancellationToken.Token).ConfigureAwait(false);

                    // If message is a ping, send a pong
                    if (this.IsAPing(receivedMessageBytes))
                    {
                        // Holding the lock keeps the pong from overlapping a notification being
                        // sent by SendMessageToBrowserAsync.
                        await sendToBrowserLock.WaitAsync();
                        try
                        {
                            await webSocket.SendAsync(PONGBYTES, WebSocketMessageType.Text, true, cancellationToken.Token);
                        }
                        finally
                        {
                            sendToBrowserLock.Release();
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // Cancellation is logged without breaking; the while condition then sees the
                    // cancelled token and exits.
                    Log.Error(ex, "websocket operation cancelled");
                }
                catch (WebSocketException wse) when (wse.WebSocketErrorCode == WebSocketError.ConnectionClosedPrematurely)
                {
                    // Abrupt disconnects leave the loop directly; other WebSocketExceptions are
                    // not caught here and propagate to the caller.
                    Log.Error("websocket operation closed prematurely");
                    break;
                }
            }

            // The socket is closed only when Dispose requested the stop; CancellationToken.None is
            // used because the handler's own token is already cancelled.
            if (cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await this.webSocket.CloseAsync(WebSocketCloseStatus.Empty, null, CancellationToken.None);
                }
                catch (OperationCanceledException ex)
                {
                    Log.Error(ex, "Failed to close websocket");
                }
            }
        }

        /// <summary>
        /// Sockets not in the Open state are skipped silently. A WebSocketException is logged
        /// together with its Data entries instead of being rethrown, so a failing socket does not
        /// stop WebSocketManager's loops that send to several handlers.
        /// </summary>
        public async Task SendMessageToBrowserAsync(byte[] message)
        {
            await sendToBrowserLock.WaitAsync();
            try
            {
                if (webSocket.State == WebSocketState.Open)
                {
                    var arraySegment = new ArraySegment<byte>(message, 0, message.Length);
                    await webSocket.SendAsync(arraySegment, WebSocketMessageType.Text, true, cancellationToken.Token);
                }
            }
            catch (WebSocketException wse)
            {
                Log.Error(wse, "WebSocket failed to send message to browser, error code: {EErrorCode}, ws error code: {EWebSocketErrorCode}", wse.ErrorCode, wse.WebSocketErrorCode);
                StringBuilder sb = new StringBuilder();
                foreach (System.Collections.DictionaryEntry entry in wse.Data)
                {
                    sb.Append($"{entry.Key}: {entry.Value}{Environment.NewLine}");
                }
                Log.Debug("Additional WebSocket data: {DataStringBuilder}", sb);
            }
            finally
            {
                sendToBrowserLock.Release();
            }
        }

        /// <summary>
        /// Cancelling the token ends HandleWebsocketConnectionAsync's loop, which then closes the
        /// socket.
        /// </summary>
        public void Dispose()
        {
            cancellationToken.Cancel();
        }

        /// <summary>
        /// Prefix match: true when the first four bytes equal ASCII "ping", so "ping" followed by
        /// other bytes or by the buffer's unused zeros also counts; a zero-filled buffer fails at
        /// the first byte.
        /// </summary>
        private bool IsAPing(byte[] data)
        {
            if (data.Length < PINGBYTES.Length)
            {
                return false;
            }

            for (int i = 0; i < PINGBYTES.Length; i++)
            {
                if (data[i] != PINGBYTES[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
