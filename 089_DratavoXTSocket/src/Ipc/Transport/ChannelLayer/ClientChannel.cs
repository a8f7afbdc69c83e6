/*
 * Connects a client socket to a program identifier, then wraps it in a socket IO object whose
 * receiver loop raises message and status events. Incoming messages are deserialized into
 * XtsResult values and re-raised as XtsResultEvent with connection data, while outgoing queries
 * are written as JSON through the same IO object. Connection changes from the socket, and a
 * receiver that stops, both surface as ConnectionEvent. The socket, IO object and cancellation
 * source are shared fields that DisconnectChannel and Dispose release, and ConnectChannelAsync
 * must succeed before SendXtsQueryAsync can write.
 */
namespace Dratavo.XTSocket.Ipc.Transport.ChannelLayer;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Models;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.ChannelLayer.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

internal sealed class ClientChannel : IClientChannel
{
    public event EventHandler<XtsResultEventData>? XtsResultEvent;

    public event EventHandler<ConnectionData>? ConnectionEvent;

    private readonly Func<IClientSocket> createClientSocket;

    private readonly Func<ISocket, ISocketIo> createSocketIo;

    private readonly IDeserializer deserializer;

    private readonly ILogger<ClientChannel> logger;

    private CancellationTokenSource? cancellationTokenSource;

    private IClientSocket? clientSocket;

    private ISocketIo? socketIo;

    private bool isDisposed;

    private readonly object disposeLock;

    public ClientChannel(
        Func<IClientSocket> createClientSocket,
        Func<ISocket, ISocketIo> createSocketIo,
        IDeserializer deserializer,
        ILogger<ClientChannel>? logger = null)
    {
        this.createClientSocket = createClientSocket;
        this.createSocketIo = createSocketIo;
        this.deserializer = deserializer;
        // Without a logger the null logger is used, so the debug calls need no null checks.
        this.logger = logger ?? NullLogger<ClientChannel>.Instance;
        this.disposeLock = new object();
    }

    public async Task<bool> ConnectChannelAsync(
        string progId,
        CancellationToken cancellationToken)
    {
        this.logger.LogDebug(
            "Setting up channel {progId}",
            progId);

        this.ThrowIfDisposed();

        // A repeated connect first releases the previous socket, IO object and cancellation
        // source, so only one connection is held at a time.
        if (this.clientSocket is not null)
        {
            this.DisconnectChannel();
        }

        var socket = this.createClientSocket();
        // Subscribed before ConnectAsync, so any connection change the socket raises while
        // connecting is forwarded.
        socket.ConnectionEvent += this.OnConnectionEvent;

        if (!await socket
            .ConnectAsync(
                progId,
                cancellationToken)
            .ConfigureAwait(false))
        {
            // The failed socket is stored so that DisconnectChannel can unsubscribe and dispose it
            // before false is returned.
            this.clientSocket = socket;
            this.DisconnectChannel();

            return false;
        }

        // Not awaited. The IO object is created and stored before the receiver's first await, so
        // socketIo is already set when true is returned.
        this.TryStartingReceiverAsync(socket);
        this.clientSocket = socket;
        return true;
    }

    public async Task<bool> SendXtsQueryAsync(
        XtsQuery xtsQuery,
        CancellationToken cancellationToken)
    {
        this.logger.LogDebug(
            "SendXtsQueryAsync {queryType}",
            xtsQuery.type);

        this.ThrowIfDisposed();

        // Read once into a local, so the null check and the write use the same object even if a
        // disconnect clears the field.
        var io = this.socketIo;
        if (io is null)
        {
            this.logger.LogDebug("Socket Io is not set for client channel");

            return false;
        }

        // Write exceptions propagate to the caller; true only means the write completed.
        await io.WriteMessageAsync(
            xtsQuery.ToJson(),
            cancellationToken).ConfigureAwait(false);

        return true;
    }

    public void DisconnectChannel()
    {
        // Cancelling first stops the receiver loop through its token before the socket and IO
        // object are released.
        this.DisposeCancellationTokenSource();
        this.DisposeClientSocket();
    }

    private void OnConnectionEvent(
        object? sender,
        bool isConnected)
    {
        this.logger.LogDebug(
            "OnConnectionEvent {isConnected}",
            isConnected);

        // The isConnected flag is only logged; the forwarded data is read from the socket itself.
        if (sender as ISocket is not { } socket)
        {
            return;
        }

        this.ConnectionEvent?.Invoke(
            this,
            socket.GetConnectionData());
    }

    private async void TryStartingReceiverAsync(
        ISocket connectedSocket)
    {
        try
        {
            // Stored so DisconnectChannel can cancel the receiver loop through this source.
            var cts = new CancellationTokenSource();
            this.cancellationTokenSource = cts;

            var io = this.createSocketIo(connectedSocket);
            io.MessageReceivedEvent += this.OnMessageReceived;
            io.ReceiverStatusEvent += this.OnReceiverStatusEvent;
            this.socketIo = io;
            
            // Any exception from the receiver is caught and logged here, because an async void
            // method has no caller that could observe it.
            await io.
                StartReceiverAsync(cts.Token)
                .ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            this.logger.LogDebug(
                exception,
                "Error in the receiver");
        }
    }

    private void OnMessageReceived(
        object? sender,
        string message)
    {
        this.logger.LogDebug(
            "OnMessageReceived {Message}",
            message);

        if (sender as ISocketIo is not { } io)
        {
            return;
        }

        // Messages that don't deserialize into an XtsResult are dropped, recorded only by the
        // debug log above.
        if (this.deserializer.Try<XtsResult>(message) is not { } xtsResult)
        {
            return;
        }

        // The connection data comes from the receiving socket, combined with the result's
        // processData.
        this.XtsResultEvent?.Invoke(
            this,
            new XtsResultEventData(
                io.GetSocket()
                    .GetConnectionData(xtsResult.processData),
                xtsResult));
    }

    private void OnReceiverStatusEvent(
        object? sender,
        bool status)
    {
        this.logger.LogDebug(
            "OnReceiverStatusEvent {Status}",
            status);

        if (sender as ISocketIo is not { } io)
        {
            return;
        }

        // True means the receiver is running and nothing is raised; false means it stopped.
        if (status)
        {
            return;
        }

        // The stop is reported first, then the socket and IO object are released. The cancellation
        // source stays until the next disconnect or connect.
        this.ConnectionEvent?.Invoke(
            this,
            io.GetSocket().GetConnectionData());
        this.DisposeClientSocket();
    }

    public void Dispose()
    {
        lock (this.disposeLock)
        {
            if (this.isDisposed)
            {
                return;
            }

            this.DisconnectChannel();

            // Set only after DisconnectChannel returns; repeated Dispose calls then return early.
            this.isDisposed = true;
        }
    }

    private void DisposeCancellationTokenSource()
    {
        if (this.cancellationTokenSource is not { } cts)
        {
            return;
        }

        // Cancel is wrapped, so an exception from it still lets the source be disposed and
        // cleared.
        this.TryCancellingToken();

        cts.Dispose();
        this.cancellationTokenSource = null;
    }

    private void DisposeClientSocket()
    {
        var socket = this.clientSocket;
        var io = this.socketIo;
        if (socket is null)
        {
            return;
        }

        // Handlers are removed before Dispose so events raised while the socket shuts down don't
        // reach this channel.
        socket.ConnectionEvent -= this.OnConnectionEvent;
        if (io is not null)
        {
            io.MessageReceivedEvent -= this.OnMessageReceived;
            io.ReceiverStatusEvent -= this.OnReceiverStatusEvent;
        }

        socket.Dispose();
        this.clientSocket = null;
        // Clearing socketIo makes later SendXtsQueryAsync calls return false.
        this.socketIo = null;
    }

    private void ThrowIfDisposed()
    {
        lock (this.disposeLock)
        {
            if (!this.isDisposed)
            {
                return;
            }

            throw new ObjectDisposedException(nameof(ClientChannel));
        }
    }

    private void TryCancellingToken()
    {
        try
        {
            this.cancellationTokenSource?.Cancel();
        }
        catch (Exception exception)
        {
            this.logger.LogDebug(
                exception,
                "Cancelling seems to have failed");
        }
    }
}
