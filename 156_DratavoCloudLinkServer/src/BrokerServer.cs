/*
 * Runs as a hosted service that keeps one long-lived duplex gRPC call open to a broker, runs the
 * broker's requests through registered actions, and writes each result back on the same call.
 * StartAsync hands each connection attempt to a retry wrapper. Each attempt gets an access token,
 * uses its Name claim as the server id, opens an HTTPS channel and reads the response stream with
 * several handlers running in parallel. All handlers share one request stream, so a static
 * semaphore makes their writes take turns. The current channel is shared state: a connection
 * attempt sets it, and the failure handler or StopAsync shuts it down. Certificate exchange and
 * deletion requests sent to any node also produce a follow-up broadcast to the other nodes,
 * encrypted with agent certificates.
 */
using Dratavo.CloudLinkAgent.NetCore.Setup;
using Dasync.Collections;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.Transport;
using Dratavo.CloudLink.NetStandard;
using Dratavo.CloudLink.Server.CertificateManagement;
using Dratavo.NetCore.X509.Abstractions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using X509 = System.Security.Cryptography.X509Certificates;

namespace Dratavo.CloudLink.Server
{
    /// <summary>
    /// Representation of Broker Server.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class BrokerServer : IHostedService
    {
        /// <summary>
        /// One slot, so only one handler at a time writes to the shared request stream while many
        /// messages are being handled at once. Because the field is static, every BrokerServer
        /// instance in the process shares it.
        /// </summary>
        private static readonly SemaphoreSlim _grpcTransportSemaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Caps the number of handlers running at once at Math.Min(ProcessorCount * 8, 100). For
        /// example, 4 cores give 32, while 16 cores give 100 instead of 128.
        /// </summary>
        private static readonly int _grpcStreamLimit = 100;
        private readonly ILogger _logger;
        private readonly ICloudLinkAgentBinarySerializer _serializer;
        private readonly ITransportConfiguration _transportConfiguration;
        private readonly CloudLinkAgentNodeIdSupplier _cloudLinkAgentNodeIdSupplier;
        private readonly CloudLinkAgentCertificateCollectionSupplier _cloudLinkAgentCertificateCollectionSupplier;
        private readonly BrokerUriSupplier _uriSupplier;
        private readonly IServiceProvider _serviceProvider;
        private readonly ServerAuthorizationTokenSupplier _authorizationTokenSupplier;
        private readonly BrokerServerActions _brokerServerActions;
        private readonly CloudLinkTransportFactory _grpcTransportFactory;
        /// <summary>
        /// The channel of the live connection. It is set once the call has started, shut down and
        /// cleared by FailureHandler, and shut down by StopAsync.
        /// </summary>
        private Channel? _authenticatedChannel;
        /// <summary>
        /// The full text of the last exception that was logged, so a failure that repeats across
        /// retries is logged in short form.
        /// </summary>
        private string? _previousExceptionLogged;
        /// <summary>
        /// StartAsync creates it and StopAsync cancels it. It is null until StartAsync runs, which
        /// is why StopAsync uses ?. on it.
        /// </summary>
        private CancellationTokenSource? _stoppingCts;
        /// <summary>
        /// Constructor initializes an instance of <see cref="BrokerServer"/> class with defined parameters.
        /// </summary>
        /// <param name="uriSupplier">The url of the broker server.</param>
        /// <param name="authorizationTokenSupplier">The authorization token for the server.</param>
        /// <param name="serializer">The serializer object.</param>
        /// <param name="serviceProvider">The service instance.</param>
        /// <param name="brokerServerActions">The parameter is meant to hold all actions.</param>
        /// <param name="grpcTransportFactory">Builds a gRPC Transport.</param>
        /// <param name="logger">The logger instance.</param>
        /// <param name="transportConfiguration">The transport configuration instance.</param>
        /// <param name="cloudLinkAgentNodeIdSupplier">Gets the CloudLinkAgent node id.</param>
        /// <param name="cloudLinkAgentCertificateCollectionSupplier">Gets the CloudLinkAgent certificates.</param>
        public BrokerServer(BrokerUriSupplier uriSupplier, ServerAuthorizationTokenSupplier authorizationTokenSupplier,
            ICloudLinkAgentBinarySerializer serializer, IServiceProvider serviceProvider, BrokerServerActions brokerServerActions,
            CloudLinkTransportFactory grpcTransportFactory, ILogger logger, ITransportConfiguration transportConfiguration, CloudLinkAgentNodeIdSupplier cloudLinkAgentNodeIdSupplier,
            CloudLinkAgentCertificateCollectionSupplier cloudLinkAgentCertificateCollectionSupplier)
        {
            // Every dependency is required, and a null argument throws ArgumentNullException
            // naming that parameter.
            _uriSupplier = uriSupplier ?? throw new ArgumentNullException(nameof(uriSupplier));
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _authorizationTokenSupplier = authorizationTokenSupplier ?? throw new ArgumentNullException(nameof(authorizationTokenSupplier));
            _brokerServerActions = brokerServerActions ?? throw new ArgumentNullException(nameof(brokerServerActions));
            _grpcTransportFactory = grpcTransportFactory ?? throw new ArgumentNullException(nameof(grpcTransportFactory));
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _transportConfiguration = transportConfiguration ?? throw new ArgumentNullException(nameof(transportConfiguration));
            _cloudLinkAgentNodeIdSupplier = cloudLinkAgentNodeIdSupplier ?? throw new ArgumentNullException(nameof(cloudLinkAgentNodeIdSupplier));
            _cloudLinkAgentCertificateCollectionSupplier = cloudLinkAgentCertificateCollectionSupplier ?? throw new ArgumentNullException(nameof(cloudLinkAgentCertificateCollectionSupplier));
        }

        /// <summary>
        /// Starts lifetime for server.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // A new source on every start, linked with the host's token, so either the host token
            // or StopAsync can end the connection loop.
            _stoppingCts = new CancellationTokenSource();
            using var stoppingSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _stoppingCts.Token);
            var stoppingToken = stoppingSource.Token;
            // Each connection attempt goes through RetryOnFailureAsync with FailureHandler as its
            // failure callback, and HandleFaults wraps that. StartAsync awaits the whole chain, so
            // it returns only when the chain ends.
            var connectionHandler = new ServerWrapper(_logger, _transportConfiguration);
            await connectionHandler.HandleFaults(
                () => connectionHandler.RetryOnFailureAsync(() => DuplexConnectionInitiation(stoppingToken),
                    FailureHandler()));
        }

        /// <summary>
        /// Builds the callback that runs after a failed attempt. It first shuts down and clears the
        /// channel so the next attempt starts on a new one, and only then logs.
        /// </summary>
        private Func<Exception, Task> FailureHandler()
        {
            return async exception =>
            {
                if (_authenticatedChannel != null)
                {
                    await _authenticatedChannel.ShutdownAsync();
                    _authenticatedChannel = null;
                }

                var message = exception.ToString();
                // Compares the full ToString text, stack trace included, so only identical
                // failures count as repeats. For example, the same timeout twice in a row logs the
                // full text once and the short line the second time. A null previous value never
                // matches.
                if (message.Equals(_previousExceptionLogged))
                {
                    _logger.LogError(
                        "Error occured during broker communication. Will attempt reconnection. Same as previous exception.");
                }
                else
                {
                    _previousExceptionLogged = message;
                    _logger.LogError($"Error occured during broker communication. Will attempt reconnection. Exception {message}");
                }
            };
        }

        /// <summary>
        /// One connection attempt: get a token, build the call metadata and channel, then read
        /// messages until cancellation. Any exception thrown here goes to the retry wrapper and
        /// FailureHandler.
        /// </summary>
        private async Task DuplexConnectionInitiation(CancellationToken cancellationToken)
        {
            // Cancellation between retries ends the attempt before another token request is made.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var token = await GetAuthorizationToken();
            // Only the Unauthorized status is rejected here. Any other status goes on to JWT
            // parsing.
            if (token.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new InvalidCredentialException($"Not able to retrieve access token from authorization server. Failed with status code {token.StatusCode}");
            }
            // ReadJwtToken decodes the token so its claims can be read. The Name claim becomes the
            // server_id sent to the broker.
            var jwt = new JwtSecurityTokenHandler().ReadJwtToken(token.AccessToken);
            var subject = jwt.Claims.FirstOrDefault(c => c.Type.Equals(ClaimTypes.Name));

            // A token without a Name claim gives no server id, so the attempt fails and goes
            // through the retry path.
            if (subject == null)
            {
                throw new InvalidOperationException();
            }

            var grpcChannelOptions = new GrpcChannelOptions();

            // With no keep-alive time configured, null options go to the channel factory. When it
            // is set, the timeout and ping count are read with .Value, so they must be set as
            // well.
            if (_transportConfiguration.KeepAliveTimeInMs is null)
            {
                grpcChannelOptions = null;
            }
            else
            {
                grpcChannelOptions = new GrpcChannelOptions
                {
                    KeepAliveTimeInMs = _transportConfiguration.KeepAliveTimeInMs.Value,
                    KeepAliveTimeoutInMs = _transportConfiguration.KeepAliveTimeoutInMs.Value,
                    MaxPingsWithoutData = _transportConfiguration.MaxPingsWithoutData.Value,
                    AllowedPingsWithoutCalls = true
                };
            }

            // Call metadata that tells the broker which server (the token subject) and which node
            // this stream belongs to.
            var metaData = new Metadata();
            metaData.Add("server_id", subject.Value);
            metaData.Add("node_id", _cloudLinkAgentNodeIdSupplier.Invoke());

            // The token delegate always returns the token fetched above, so the channel uses that
            // one token for its whole life.
            var channel = _grpcTransportFactory.CreateHttpsChannel(_uriSupplier.Invoke(),
                    () => Task.FromResult(token), grpcChannelOptions);

            // Opens the duplex call with the configured deadline and the default cancellation
            // token, so cancelling the stopping token does not cancel the call itself.
            var call = _grpcTransportFactory.CreateMessengerClient(channel).ExchangeMessageStreams(metaData, _transportConfiguration.GetCallDeadline(), default);
            try
            {
                // Stored before reading starts, so FailureHandler and StopAsync can shut this
                // channel down.
                _authenticatedChannel = channel;

                while (!cancellationToken.IsCancellationRequested)
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        // Reads broker messages one at a time from the response stream and passes
                        // each one to ProcessMessageRequest, running up to the computed limit at
                        // the same time.
                        await new AsyncEnumerable<ProtoMessage>(async yield =>
                            {
                                while (await call.ResponseStream.MoveNext().ConfigureAwait(false))
                                {
                                    await yield.ReturnAsync(call.ResponseStream.Current).ConfigureAwait(false);
                                }
                            })
                            .ParallelForEachAsync(messageRequest => ProcessMessageRequest(messageRequest, call), 
                                Math.Min(Environment.ProcessorCount * 8, _grpcStreamLimit), cancellationToken);

                        // If the stream ends normally without cancellation, the broker has closed
                        // it. Throwing Unavailable turns this into a failure, so the retry path
                        // reconnects.
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            throw new RpcException(new Status(StatusCode.Unavailable,
                                "Broker closed the response stream."));
                        }
                    }
                }

                 // Reached only after cancellation. It tells the broker this side will send
                 // nothing more.
                 await call.RequestStream.CompleteAsync();
            }
            finally
            {
                // Runs on every outcome, including errors thrown by the reading loop, so each
                // attempt releases its call before the next one opens.
                call?.Dispose();
            }
        }

        /// <summary>
        /// Deserializes the request and finds its action by name, then runs the action and writes
        /// the output tagged with this node's id. The certificate returned by deserialization is
        /// used later to encrypt an error reply.
        /// </summary>
        private async Task ProcessMessageRequest(ProtoMessage request, AsyncDuplexStreamingCall<ProtoMessage, ProtoMessage> call)
        {
            var (obj, cert) = _serializer.Deserialize(typeof(TransportRequest<object>), request.Payload.ToByteArray(), request.Attributes);

            var transportRequestObject = (TransportRequest<object>)obj;

            // This throw happens outside the try below, so an unknown action gets no error reply;
            // the exception goes back to the parallel reading loop.
            if (!_brokerServerActions.TryGetAction(transportRequestObject.Action, out var action))
            {
                _logger.LogError("Error occured during broker communication. Will attempt reconnection..");
                throw new RpcException(new Status(StatusCode.Unknown,
                    "Failure during Process Message Request"));
            }

            try
            {
                // Read before the action runs. If the attribute is missing, deliveryType is null,
                // which never equals AnyNode, so no broadcast follows.
                request.Attributes.TryGetValue("DeliveryType", out var deliveryType);
                var actionOutput = await action(_serializer, _serviceProvider, request).ConfigureAwait(false);

                // The lock is taken only after the action finishes, so a slow action does not hold
                // up writes from other handlers.
                await _grpcTransportSemaphoreSlim.WaitAsync();

                try
                {
                    actionOutput.Attributes.Add("NodeId", _cloudLinkAgentNodeIdSupplier.Invoke());
                    await call.RequestStream.WriteAsync(actionOutput).ConfigureAwait(false);

                    // For requests sent to any node, a certificate exchange or deletion is then
                    // broadcast to the other nodes. The broadcast is written under the same lock,
                    // so it follows the reply with no other write in between.
                    if (deliveryType == RequestDeliveryType.AnyNode.ToString())
                    {
                        if (transportRequestObject.Action.Equals(RemoteAction.GetName<ICertificateRotationManager, CertificateExchangeRequest, CertificateExchangeResponse>(x => x.ExchangeClientCertificates), StringComparison.OrdinalIgnoreCase))
                        {
                            var broadcastRequestExchangeCertificates = CreateExchangeCertificateBroadcastRequest(request);
                            await call.RequestStream.WriteAsync(broadcastRequestExchangeCertificates).ConfigureAwait(false);
                        }
                        else if (transportRequestObject.Action.Equals(RemoteAction.GetName<ICertificateRotationManager, CloudLinkAgentCertificateDeletionRequest, VoidResponse>(x => x.DeleteCloudLinkAgentCertificate), StringComparison.OrdinalIgnoreCase))
                        {
                            var broadcastRequestDeleteAgentCertificate = CreateDeleteCloudLinkAgentCertificateBroadcastRequest(request);
                            await call.RequestStream.WriteAsync(broadcastRequestDeleteAgentCertificate).ConfigureAwait(false);
                        }
                    }
                }
                finally
                {
                    _grpcTransportSemaphoreSlim.Release();
                }
            }
            catch (Exception ex)
            {
                // A failure in the action, in the write, or while building a broadcast becomes an
                // error response that carries the exception, encrypted with the certificate from
                // the incoming request.
                var failedTransportResponse = new TransportResponse<object>
                {
                    Exception = ex,
                    Response = null
                };

                var resultMessage = new ProtoMessage();
                // The request's message id becomes InResponseTo, so the broker can match this
                // error to the request it answers.
                request.Attributes.TryGetValue("MessageId ", out var messageId);

                resultMessage.Attributes.Add("DeliveryResult", DeliveryResult.RecipientsError.ToString());
                resultMessage.Attributes.Add("InResponseTo", messageId);
                resultMessage.Attributes.Add("MessageType", MessageType.Response.ToString());
                resultMessage.Attributes.Add("NodeId", _cloudLinkAgentNodeIdSupplier.Invoke());
                resultMessage.Payload = ByteString.CopyFrom(_serializer.Serialize(failedTransportResponse, cert, resultMessage.Attributes));

                _logger.LogError($"Exception while executing action {transportRequestObject.Action}. Exception {ex}");

                // The lock is taken again here. If the failure happened while the lock was held,
                // the inner finally has already released it, so this wait does not block forever.
                await _grpcTransportSemaphoreSlim.WaitAsync();

                try
                {
                    await call.RequestStream.WriteAsync(resultMessage).ConfigureAwait(false);
                }
                finally
                {
                    _grpcTransportSemaphoreSlim.Release();
                }
            }
        }

        /// <summary>
        /// Builds the deletion broadcast. It chooses the agent certificates whose key equals the
        /// request's encryption configuration id and uses them to encrypt a new deletion request
        /// with the same agent name and id.
        /// </summary>
        private ProtoMessage CreateDeleteCloudLinkAgentCertificateBroadcastRequest(ProtoMessage request)
        {
            var (obj, cert) = _serializer.Deserialize(typeof(TransportRequest<CloudLinkAgentCertificateDeletionRequest>), request.Payload.ToByteArray(), request.Attributes);

            var transportRequestObject = (TransportRequest<CloudLinkAgentCertificateDeletionRequest>)obj;

            var broadcastRequest = CreateBroadcastRequest(request);

            // The configuration id also goes in an attribute, so receivers know which
            // configuration the message is about.
            broadcastRequest.Attributes.Add("MessageSecurityConfigurationId ", transportRequestObject.Request.EncryptionConfigurationIdentifier);

            var claCertCollection = _cloudLinkAgentCertificateCollectionSupplier.Invoke();
            var cloudLinkAgentCertificateCollection = BuildCertificateObject(claCertCollection);

            // FirstOrDefault on a dictionary gives a default pair, with a null Value, when no key
            // matches the id.
            var broadcastTransportCertificate =
               cloudLinkAgentCertificateCollection
                .Where(x => x.Key == transportRequestObject.Request.EncryptionConfigurationIdentifier)
                .FirstOrDefault();

            var broadcastCertificate = broadcastTransportCertificate.Value;

            var broadcastTransportRequestObject = new TransportRequest<CloudLinkAgentCertificateDeletionRequest>
            {
                Action = RemoteAction.GetName<ICertificateRotationManager, CloudLinkAgentCertificateDeletionRequest, VoidResponse>(ds => ds.DeleteCloudLinkAgentCertificate),
                Request = new CloudLinkAgentCertificateDeletionRequest
                {
                    AgentName = transportRequestObject.Request.AgentName,
                    EncryptionConfigurationIdentifier = transportRequestObject.Request.EncryptionConfigurationIdentifier
                }
            };

            broadcastRequest.Payload = ByteString.CopyFrom(_serializer.Serialize(broadcastTransportRequestObject, broadcastCertificate, broadcastRequest.Attributes));

            return broadcastRequest;
        }

        /// <summary>
        /// Builds the exchange broadcast. The payload is the raw configuration of the matching
        /// configuration, sent as an UpdateClientCertificates request, but it is encrypted with the
        /// first configuration whose key differs. For example, with configurations A and B and a
        /// request for A, A's certificates travel encrypted with B's.
        /// </summary>
        private ProtoMessage CreateExchangeCertificateBroadcastRequest(ProtoMessage request)
        {
            var (obj, cert) = _serializer.Deserialize(typeof(TransportRequest<CertificateExchangeRequest>), request.Payload.ToByteArray(), request.Attributes);

            var transportRequestObject = (TransportRequest<CertificateExchangeRequest>)obj;

            var broadcastRequest = CreateBroadcastRequest(request);
            broadcastRequest.Attributes.Add("MessageSecurityConfigurationId ", transportRequestObject.Request.EncryptionConfigurationIdentifier);

            // These are the certificates the broadcast hands on, still in configuration form and
            // not as decoded X509 objects.
            var cloudLinkAgentCertificates =
               _cloudLinkAgentCertificateCollectionSupplier.Invoke()
                    .Where(x => x.Key == transportRequestObject.Request.EncryptionConfigurationIdentifier)
                    .FirstOrDefault()
                    .Value;

            var claCertCollection = _cloudLinkAgentCertificateCollectionSupplier.Invoke();
            var cloudLinkAgentCertificateCollection = BuildCertificateObject(claCertCollection);

            // Chooses a configuration other than the requested one. With a single configuration no
            // key differs, so broadcastCertificate is null.
            var broadcastTransportCertificate =
               cloudLinkAgentCertificateCollection
                .Where(x => x.Key != transportRequestObject.Request.EncryptionConfigurationIdentifier)
                .FirstOrDefault();

            var broadcastCertificate = broadcastTransportCertificate.Value;

            var broadcastTransportRequestObject = new TransportRequest<System.Collections.Generic.IDictionary<string, CloudLinkAgentConfigurationCertificates>>
            {
                Action = RemoteAction.GetName<IClaCertificateRotationManager, System.Collections.Generic.IDictionary<string, CloudLinkAgentConfigurationCertificates>, VoidResponse>(ds => ds.UpdateClientCertificates),
                Request = new System.Collections.Generic.Dictionary<string, CloudLinkAgentConfigurationCertificates>() { { transportRequestObject.Request.EncryptionConfigurationIdentifier, cloudLinkAgentCertificates } },
            };

            broadcastRequest.Payload = ByteString.CopyFrom(_serializer.Serialize(broadcastTransportRequestObject, broadcastCertificate, broadcastRequest.Attributes));

            return broadcastRequest;
        }

        /// <summary>
        /// Builds the shared header of a broadcast. An empty InResponseTo marks the message as a
        /// new request and not a reply. Filter, NodeId and From all carry this node's id, and To is
        /// copied from the incoming request.
        /// </summary>
        private ProtoMessage CreateBroadcastRequest(ProtoMessage request)
        {
            var broadCastRequest = new ProtoMessage();
            request.Attributes.TryGetValue("To", out string destination);

            broadCastRequest.Attributes.Add("InResponseTo", string.Empty);
            broadCastRequest.Attributes.Add("Filter", _cloudLinkAgentNodeIdSupplier.Invoke());
            // Each broadcast gets a new GUID as its id, written as 32 hex digits with no hyphens
            // ("N" format).
            broadCastRequest.Attributes.Add("MessageId ", Guid.NewGuid().ToString("N"));
            broadCastRequest.Attributes.Add("MessageType", MessageType.Request.ToString());
            broadCastRequest.Attributes.Add("DeliveryType", RequestDeliveryType.Broadcast.ToString());
            broadCastRequest.Attributes.Add("NodeId", _cloudLinkAgentNodeIdSupplier.Invoke());
            broadCastRequest.Attributes.Add("From", _cloudLinkAgentNodeIdSupplier.Invoke());
            broadCastRequest.Attributes.Add("To", destination);

            return broadCastRequest;
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Stopping cancels the connection loop and closes the current channel; if a reconnect
            // is in progress, there may be no channel to close yet.
            _stoppingCts?.Cancel();
            if (_authenticatedChannel != null)
            {
                // Returning the shutdown task lets the host wait until the channel has closed.
                return _authenticatedChannel.ShutdownAsync();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Logs only the exception message and then rethrows it unchanged, so the retry path still
        /// gets the original exception and logs it in full.
        /// </summary>
        private async Task<AuthorizationTokenResponse> GetAuthorizationToken()
        {
            try
            {
                return await _authorizationTokenSupplier();
            }
            catch (Exception ex)
            {
                _logger.LogError($"Authorization failure: {ex.Message}. Reconnect attempt.");
                throw;
            }
        }

        /// <summary>
        /// Decodes each configuration's base64 certificate strings into X509Certificate2 objects
        /// and keeps the same keys. The two agent certificates are loaded with their passwords and
        /// the two client certificates without. Bad base64 throws FormatException, which ends in
        /// ProcessMessageRequest's catch as an error reply.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, CryptographyCertificates> BuildCertificateObject(System.Collections.Generic.Dictionary<string, CloudLinkAgentConfigurationCertificates> cloudLinkAgentConfigurationCertificates)
        {
            var cryptographyCertificates = new System.Collections.Generic.Dictionary<string, CryptographyCertificates>();

            foreach (var item in cloudLinkAgentConfigurationCertificates)
            {
                // The argument order is agent signing, client encryption, client signing, then
                // agent encryption.
                cryptographyCertificates.Add(
                    item.Key, new CryptographyCertificates(
                        new X509.X509Certificate2(Convert.FromBase64String(item.Value.AgentSigningCertificate), item.Value.AgentSigningCertificatePassword),
                        new X509.X509Certificate2(Convert.FromBase64String(item.Value.ClientEncryptionCertificate)),
                        new X509.X509Certificate2(Convert.FromBase64String(item.Value.ClientSigningCertificate)),
                        new X509.X509Certificate2(Convert.FromBase64String(item.Value.AgentEncryptionCertificate), item.Value.AgentEncryptionCertificatePassword)));
            }

            return cryptographyCertificates;
        }
    }
}
