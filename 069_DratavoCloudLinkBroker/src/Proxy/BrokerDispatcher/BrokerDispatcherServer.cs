using System.Collections.Concurrent;
using System.Threading.Channels;
using Channel = System.Threading.Channels.Channel;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.CloudLink.Broker.BroadcastHandler;
using Dratavo.NetStandard;

namespace Dratavo.CloudLink.Broker.Proxy.BrokerDispatcher;
/// <summary>
/// Broker Dispatcher Server is responsible for handling the communication of the parent broker dispatcher with its child
/// nodes via internal gRPC connection. Additionally it also handles the communication with CLA to deliver the final message
/// from or to the CLA.
/// This class provides methods to start the server, handle incoming requests from the child nodes, and send responses back to the child nodes.
/// Each broker dispatcher server is tightly coupled to a specific gRPC connection with CLA.
/// </summary>
public class BrokerDispatcherServer : IBrokerDispatcherServer
{
    private readonly IBrokerDispatcher _parentBrokerDispatcher;
    private readonly IBrokerDispatcherClientFactory _brokerClientFactory;
    private readonly IAsyncStreamReader<ProtoMessage> _streamReader;
    private readonly IAsyncStreamWriter<ProtoMessage> _streamWriter;
    private readonly DiscoveryServiceConfiguration _discoveryServiceConfiguration;
    private readonly IBrokerBroadcastHandler _brokerBroadcastHandler;
    private readonly ServerCallContext _context;
    private readonly ILogger<BrokerDispatcherServer> _logger;
    private readonly CancellationToken _cancellationToken;
    /// <summary>
    /// The channel decouples callers of Send from the single gRPC stream writer, so many threads
    /// may queue while only CLAWriterThread writes to the stream.
    /// </summary>
    private readonly Channel<ProtoMessage> _writerChannel = Channel.CreateUnbounded<ProtoMessage>(
        new UnboundedChannelOptions { SingleWriter = false, SingleReader = false });
    /// <summary>
    /// Keyed by the outgoing message id; CLAReaderThread uses the reply's InResponseTo attribute to
    /// find the waiting client here.
    /// </summary>
    private readonly ConcurrentDictionary<string, IBrokerDispatcherClient> _assignedClients = new();
    private bool _disposed;

    public string ServerId { get; }

    public string NodeId { get; }

    public string ConnectionId { get; }

    /// <summary>
    /// Constructs a new instance of <see cref="BrokerDispatcherServer"/>
    /// </summary>
    public BrokerDispatcherServer(
        IBrokerDispatcher parentBrokerDispatcher,
        string serverId,
        string nodeId,
        string connectionId,
        IBrokerDispatcherClientFactory brokerClientFactory,
        IAsyncStreamReader<ProtoMessage> streamReader,
        IServerStreamWriter<ProtoMessage> streamWriter,
        ILogger<BrokerDispatcherServer> logger,
        IOptions<DiscoveryServiceConfiguration> options,
        IBrokerBroadcastHandler brokerBroadcastHandler,
        ServerCallContext context)
    {
        ServerId = serverId;
        NodeId = nodeId;
        ConnectionId = connectionId;
        _parentBrokerDispatcher = parentBrokerDispatcher;
        _brokerClientFactory = brokerClientFactory;
        _logger = logger;
        _streamReader = streamReader;
        _streamWriter = streamWriter;
        _cancellationToken = context.CancellationToken;
        _discoveryServiceConfiguration = options.Value;
        _brokerBroadcastHandler = brokerBroadcastHandler;
        _context = context;
    }

    /// <summary>
    /// Starts an instance of <see cref="BrokerDispatcherServer"/> to handle reading and writing of messages from/to CLA
    /// </summary>
    public async Task StartAsync()
    {
        CheckDisposed();
        _logger.LogMethodEntry("StartAsync", ("ServerId", ServerId), ("NodeId", NodeId));
        try
        {
            // Tasks are created cold and started explicitly; both wrap async void methods, so the
            // tasks complete at the first await and their failures never reach StartAsync.
            Task writerTask = new(CLAWriterThread);
            Task readerTask = new(CLAReaderThread);

            writerTask.Start();
            readerTask.Start();

            // Keeps the call alive until the gRPC call is cancelled; returning early would end the
            // server stream for this connection.
            while (!_cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(1000);
            }
        }
        catch (Exception e)
        {
            Exception innerException = e.GetInnermostException();
            if (innerException is OperationCanceledException oce)
            {
                _logger.LogInformation("{class} [{clientId}] and node id [{nodeId}] and connection id [{connectionId}] stopping due to exception [{exception}]",
                nameof(BrokerDispatcherServer), ServerId, NodeId, ConnectionId, oce.Message);
                return;
            }
            _logger.LogError("{class} [{clientId}] and node id [{nodeId}] and connection id [{connectionId}] stopping due to exception [{exception}]",
                nameof(BrokerDispatcherServer), ServerId, NodeId, ConnectionId, e);
        }
        finally
        {
            try
            {
                // Completing the channel makes any later Send WriteAsync fail instead of queuing
                // messages nobody will write.
                _writerChannel.Writer.Complete();
            }
            catch (Exception e)
            {
                _logger.LogError("Error while executing method {methodName}. Error message: {ex.Message} & exception statcktrace {ex.StackTrace}", nameof(StartAsync), e.Message, e.StackTrace);
            }

            _logger.LogInformation("Removing server " + ServerId + NodeId);
            // The registry key is ServerId, NodeId and ConnectionId concatenated in that order; it
            // must match the key used when this server was added.
            _parentBrokerDispatcher.RemoveServer(ServerId + NodeId + ConnectionId);
            _logger.LogInformation("Removed server " + ServerId + NodeId);
        }
    }

    private async void CLAWriterThread()
    {
        try
        {
            while (!_cancellationToken.IsCancellationRequested)
            {
                // The writer reads the next queued message with the call's token, so cancellation
                // ends the loop by throwing rather than by the loop condition.
                IAsyncStreamWriter<ProtoMessage> localStreamWriter = _streamWriter;
                ProtoMessage message = await _writerChannel.Reader.ReadAsync(_cancellationToken).ConfigureAwait(false);

                await localStreamWriter.WriteAsync(message).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            // A deadline still in the future means the failure was not a timeout and is logged as
            // an error; a passed deadline is treated as a normal close.
            if (DateTime.Compare(_context.Deadline, DateTime.UtcNow) > 0)
            {
                _logger.LogError("Failed while writing to CLA - " + ex.Message);
            }
            else
            {
                _logger.LogInformation("Write channel closed due to deadline being exceeded");
                return;
            }
        }
    }

    private async void CLAReaderThread()
    {
        try
        {
            while (!_cancellationToken.IsCancellationRequested)
            {
                //read
                if (!await _streamReader.MoveNext(_cancellationToken).ConfigureAwait(false)) break;
                ProtoMessage messageResponse = _streamReader.Current;

                // dispatch
                messageResponse.Attributes.TryGetValue("InResponseTo", out string? messageRequestId);

                messageResponse.Attributes.TryGetValue("MessageType", out string? messageResponseType);
                messageResponse.Attributes.TryGetValue("DeliveryType", out string? deliveryType);

                // A reply with a known request id is handed to the waiting client and is not
                // broadcast or forwarded.
                if (messageRequestId != null && _assignedClients.TryGetValue(messageRequestId, out IBrokerDispatcherClient? assignedClient))
                {
                    // Hand over the received response to its client
                    assignedClient.ReceiveResponse(messageResponse);
                }
                else if (!string.IsNullOrEmpty(messageRequestId) || messageResponseType != MessageType.Request.ToString() || deliveryType != RequestDeliveryType.Broadcast.ToString())
                {
                    _logger.LogWarning(
                "Could not dispatch message. Client for request message id {MessageRequestId} not found.",
                messageRequestId);
                }
                else
                {
                    // Only if there is no request id dispatch the response to another broker dispatcher
                    // otherwise the message can not be correlated back to the client in case another copy of the message arrives back at the same dispatcher.

                    // If discovery service is enabled, execute the broadcasting to other broker dispatchers in a timer with 1000 ms delay in the background so that
                    // if a direct response to the request is received before, the broadcast will not be executed.
                    if (_discoveryServiceConfiguration.Enabled)
                    {
                        // The delayed broadcast runs once after 1000 ms and then never again;
                        // messageResponse.Attributes["To"] throws if the attribute is absent.
                        _ = Task.Delay(1000).ContinueWith(t => _brokerBroadcastHandler.InitiateBroadCast(messageResponse.Attributes["To"], messageResponse), TaskScheduler.Default);
                    }
                    // Forwarding happens right away, independent of the delayed broadcast.
                    await _parentBrokerDispatcher.SendAsync(messageResponse);
                }
            }
        }
        catch (Exception ex)
        {
            if (DateTime.Compare(_context.Deadline, DateTime.UtcNow) > 0)
            {
                _logger.LogError("Failed while reading from CLA - " + ex.Message);
            }
            else
            {
                _logger.LogInformation("Read channel closed due to deadline being exceeded");
                return;
            }
        }
    }

    /// <summary>
    /// Wait to send a request to the CLA server and wait for the response within the SLA timeout based on message type
    /// </summary>
    public async Task<ProtoMessage> Send(ProtoMessage messageRequest,
        bool throwOnException = false)
    {
        CheckDisposed();
        _logger.LogMethodEntry(nameof(Send), (nameof(messageRequest), messageRequest.ToString()));
        _logger.LogTrace("Dispatching message to server [{ServerId}] and node id [{NodeId}] message [{Message}]", ServerId, NodeId, messageRequest);
        // Each request gets its own client so the reply can be delivered to exactly this caller.
        IBrokerDispatcherClient client = _brokerClientFactory.Create();
        string messageId = string.Empty;
        // Messages carrying a Filter attribute are not registered, so no reply can be correlated
        // back to this call.
        if (!messageRequest.Attributes.ContainsKey("Filter"))
        {
            messageRequest.Attributes.TryGetValue("MessageId ", out messageId);
            // A duplicate message id throws before anything is queued.
            if (!_assignedClients.TryAdd(messageId!, client))
            {
                throw new InvalidOperationException($"Client {messageId} already exists");
            }
        }
        try
        {
            //queue resource
            await _writerChannel.Writer.WriteAsync(messageRequest, _cancellationToken).ConfigureAwait(false);

            //wait to recieve
            ProtoMessage response = await client.WaitToReceiveResponse(_cancellationToken);
            // The wait ends only when the reader hands over a reply or the call's token is
            // cancelled.
            return response;
        }
        catch (RpcException)
        {
            //Handle CLA connection error separately
            //broker dispatchers might have weaker connection to CLA while still available to dispatch
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogTrace("Client for message id [{MessageId}] encountered exception {exception} and will be stopped.", messageId, ex);
            // When throwOnException is false, a failed request yields an empty ProtoMessage rather
            // than an exception.
            if(throwOnException)
                throw;
            else
                return new ProtoMessage();
        }
        finally
        {
            // Always unregisters the id so a late reply is not handed to a finished client.
            _assignedClients.TryRemove(messageId, out _);
        }
    }

    private void CheckDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(BrokerDispatcherServer));
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }
        if (disposing)
        {
            // Only the client map is cleared; the streams and channel belong to the gRPC call and
            // are not disposed here.
            _assignedClients.Clear();
        }
        _disposed = true;
    }

    public void Dispose()
    {
        _logger.LogMethodEntry(nameof(Dispose));
        Dispose(true);
    }
}
