/*
 * Binds a listening endpoint for one program id and keeps a listening server socket waiting; when
 * a client connects on it, a fresh listener is created and the connected socket starts receiving
 * framed messages. Each socket's reader/writer is stored in socketIos under the socket's id, so
 * the same entry serves first as the listener and then as the live connection, until it is removed
 * on disconnect. Incoming text is deserialized into XtsQuery and raised as XtsQueryEvent, while
 * connects and disconnects raise ConnectionEvent. CreateChannelAsync must run before anything can
 * connect, and calling it again tears the earlier channel down first. Teardown cancels the shared
 * token, disposes every socket and unbinds.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.ChannelLayer.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces;

namespace Dratavo.XTSocket.Ipc.Transport.ChannelLayer
{
    internal sealed class ServerChannel : IServerChannel, IMessageHandler
    {
        public event EventHandler<XtsQueryEventData> XtsQueryEvent;
        public event EventHandler<ConnectionData> ConnectionEvent;

        private ISocketBinding socketBinding;
        private Func<ISocket, ISocketIo> createSocketIo;
        private IDeserializer deserializer;
        private IProcessUtil processUtil;
        private readonly ILogger<ServerChannel> logger;

        /// <summary>
        /// Keyed by the id the server socket reports, which is also the connectionId that callers
        /// pass to SendXtsResultAsync and SendAsync.
        /// </summary>
        private readonly ConcurrentDictionary<string, ISocketIo> socketIos;
        private string programId;
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Only kept so teardown can dispose it; teardown cancels the linked source instead.
        /// </summary>
        private CancellationTokenSource internalTokenSource;
        private bool isDisposed;
        /// <summary>
        /// Guards isDisposed so that Dispose tears down at most once and ThrowIfDisposed sees a
        /// consistent flag.
        /// </summary>
        private readonly object disposeLock;

        public ServerChannel(
            ISocketBinding socketBinding,
            Func<ISocket, ISocketIo> createSocketIo,
            IDeserializer deserializer,
            IProcessUtil processUtil,
            ILogger<ServerChannel> logger = null
        )
        {
            this.socketBinding = socketBinding;
            this.createSocketIo = createSocketIo;
            this.deserializer = deserializer;
            this.processUtil = processUtil;
            this.logger = logger ?? NullLogger<ServerChannel>.Instance;

            socketIos = new ConcurrentDictionary<string, ISocketIo>();
            disposeLock = new object();
        }

        public Task CreateChannelAsync(string progId, CancellationToken cancellationToken)
        {
            logger.LogDebug("PrepareChannelAsync {progId}", progId);

            // Throws ObjectDisposedException once Dispose has run.
            ThrowIfDisposed();

            if (programId != null)
                TearDownChannel();

            programId = progId;

            var internalSource = new CancellationTokenSource();
            // The linked token fires when the caller's token is canceled or when teardown cancels
            // this source, and it is handed to every listener and receiver this channel starts.
            var source = CancellationTokenSource.CreateLinkedTokenSource(internalSource.Token, cancellationToken);

            socketBinding.Bind(progId);

            internalTokenSource = internalSource;
            cancellationTokenSource = source;

            // programId is set above, so CreateNewServer does not take its early return here; the
            // method itself completes synchronously.
            CreateNewServer(source.Token);

            return Task.CompletedTask;
        }

        public async Task<bool> SendXtsResultAsync(
            string targetConnectionId,
            XtsResult xtsResult,
            CancellationToken cancellationToken = default
        )
        {
            logger.LogDebug("SendXtsResultAsync: response {response}", xtsResult.response);

            ThrowIfDisposed();

            if (!socketIos.TryGetValue(targetConnectionId, out var socketIo))
                return false;

            await socketIo.WriteMessageAsync(xtsResult.ToJson(), cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);

            return true;
        }

        public void TearDownChannel()
        {
            logger.LogDebug("TearDownChannel");

            DisposeCancellationTokenSource();
            DisposeServerSockets();
        }

        private void CreateNewServer(CancellationToken cancellationToken)
        {
            if (programId == null)
                return;

            var socketServer = socketBinding.CreateServerSocket();
            if (socketServer == null)
            {
                logger.LogDebug("Could not create socket server");
                return;
            }

            // The entry is stored before the connection handler is attached and before listening
            // starts, so StartReceiverAsync can find it by id when a client connects.
            socketIos[socketServer.GetId()] = createSocketIo(socketServer);
            logger.LogDebug("server created: current count {count}", socketIos.Count);

            socketServer.ConnectionEvent += OnMessengerConnected;

            // Listening runs in the background without being awaited; failures and cancellation
            // are only logged inside TryListeningAsync.
            Task.Run(async () => {
                await TryListeningAsync(socketServer, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }, cancellationToken);
        }

        private void OnMessageReceived(object sender, string message)
        {
            logger.LogDebug($"OnMessageReceived");

            if (sender is not ISocketIo socketIo)
                return;

            var deserialized = deserializer.Try<XtsQuery>(message);
            if (deserialized == null)
            {
                logger.LogDebug("Deserialization failed for message: {Message}", message);
                return;
            }

            // Connection details combine the socket's own data with the process data the client
            // sent inside the query.
            var connectionData = socketIo.GetSocket().GetConnectionData(deserialized.processData);
            XtsQueryEvent?.Invoke(this, new XtsQueryEventData(connectionData, deserialized));
        }

        /// <summary>
        /// Being async void, an exception escaping here would not reach any caller, so every
        /// failure is caught and logged below.
        /// </summary>
        private async void OnMessengerConnected(object sender, bool isConnected)
        {
            logger.LogDebug("OnMessengerConnected {isConnected}", isConnected);

            if (sender is not IServerSocket server)
                return;

            try
            {
                if (isConnected)
                {
                    ConnectionEvent?.Invoke(this, server.GetConnectionData(null));
                    // Creates the replacement listener, then awaits the receiver, so this call
                    // stays pending until that connection's receive loop ends.
                    await HandleConnectionEventAsync(server.GetId()).ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {
                    // On disconnect the entry is removed before ConnectionEvent is raised.
                    RemoveAndDisposeServerSocket(server.GetId());
                    ConnectionEvent?.Invoke(this, server.GetConnectionData(null));
                }
            }
            catch (Exception exception)
            {
                logger.LogDebug(exception, "Failed to handle connection event");
            }
        }

        private void OnReceiverStatusEvent(object sender, bool isReceiving)
        {
            logger.LogDebug("OnReceiverStatusEvent isReceiving: {status}", isReceiving);

            if (sender is not ISocketIo socketIo)
                return;

            // A true status only marks the loop starting; the connection is dropped once the
            // receive loop reports false, whether through cancellation, close or error.
            if (isReceiving)
                return;

            var socket = socketIo.GetSocket();
            ConnectionEvent?.Invoke(this, socket.GetConnectionData(null));

            RemoveAndDisposeServerSocket(socket.GetId());
        }

        public void Dispose()
        {
            lock (disposeLock)
            {
                logger.LogDebug($"Dispose");

                if (isDisposed)
                    return;

                TearDownChannel();

                isDisposed = true;
            }
        }

        private async Task TryListeningAsync(IServerSocket socket, CancellationToken cancellationToken = default)
        {
            try
            {
                await socket.ListenForConnectionAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception exception)
            {
                logger.LogWarning(exception, "Listening stopped");
            }
        }

        private async Task HandleConnectionEventAsync(string connectionId)
        {
            logger.LogDebug("HandleConnectionEvent {connectionId}", connectionId);

            // Read once into a local so a concurrent teardown that nulls the field cannot change
            // it between the check and its use.
            var source = cancellationTokenSource;
            if (source == null)
            {
                logger.LogDebug("Could not handle connection event, CancellationTokenSource is null");
                return;
            }

            CreateNewServer(source.Token);
            await StartReceiverAsync(connectionId, source.Token).ConfigureAwait(continueOnCapturedContext: false);
        }

        private async Task StartReceiverAsync(string connectionId, CancellationToken cancellationToken)
        {
            logger.LogDebug("StartReceiver {connectionId}", connectionId);

            // Throws if the entry was already removed; OnMessengerConnected catches and logs that.
            var io = socketIos[connectionId];

            // Handlers are attached before the loop starts so its initial status event and first
            // messages are not missed.
            io.MessageReceivedEvent += OnMessageReceived;
            io.ReceiverStatusEvent += OnReceiverStatusEvent;
            await io.StartReceiverAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        private void RemoveAndDisposeServerSocket(string connectionId)
        {
            logger.LogDebug("RemoveServerSocket {connectionId}", connectionId);

            // TryRemove lets the disconnect path and the receiver-stopped path both call this;
            // only the first call detaches handlers and disposes the socket.
            if (!socketIos.TryRemove(connectionId, out var socketIo))
                return;

            socketIo.MessageReceivedEvent -= OnMessageReceived;
            socketIo.ReceiverStatusEvent -= OnReceiverStatusEvent;

            DisposeServerSocket(socketIo.GetSocket());
        }

        private void DisposeCancellationTokenSource()
        {
            logger.LogDebug($"DisposeCancellationTokenSource");

            var source = cancellationTokenSource;
            var internalSource = internalTokenSource;
            if (source == null)
                return;

            // Both sources are created together, so either being null means there is nothing to
            // cancel or dispose.
            if (internalSource == null)
                return;

            TryCancellingToken();
            source.Dispose();
            internalSource.Dispose();

            cancellationTokenSource = null;
            internalTokenSource = null;
        }

        private void DisposeServerSockets()
        {
            logger.LogDebug("DisposeServerSockets: {count}", socketIos.Count);

            // With no sockets the method returns early and Unbind is not called.
            if (socketIos.IsEmpty)
                return;

            // ConcurrentDictionary allows removing entries while its keys are being enumerated.
            foreach (var serverSocketId in socketIos.Keys)
                RemoveAndDisposeServerSocket(serverSocketId);

            socketBinding.Unbind();
            socketIos.Clear();
        }

        private void DisposeServerSocket(ISocket serverSocket)
        {
            logger.LogDebug("DisposeServerSocket {id}", serverSocket.GetId());

            serverSocket.ConnectionEvent -= OnMessengerConnected;
            serverSocket.Dispose();
        }

        private void ThrowIfDisposed()
        {
            lock (disposeLock)
            {
                if (!isDisposed)
                    return;

                throw new ObjectDisposedException(nameof(ServerChannel));
            }
        }

        public async Task<bool> SendAsync(
            string targetConnectionId,
            XTSResponse xtsResponse,
            CancellationToken cancellationToken = default
        )
        {
            logger.LogDebug($"SendAsync");

            // The outgoing result carries the all-empty GUID string as its request id and the
            // local process data; delivery follows SendXtsResultAsync, returning false when no
            // connection has that id.
            var requestId = Guid.Empty.ToString();
            var result = new XtsResult(requestId, processUtil.GetProcessData(), xtsResponse.ToJSON());

            return await SendXtsResultAsync(targetConnectionId, result, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        private void TryCancellingToken()
        {
            try
            {
                cancellationTokenSource?.Cancel();
            }
            catch (Exception exception)
            {
                logger.LogDebug(exception, "Cancelling seems to have failed");
            }
        }
    }
}
