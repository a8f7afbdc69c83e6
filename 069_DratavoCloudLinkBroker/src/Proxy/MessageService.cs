/*
 * Forwards gRPC messages to an injected broker dispatcher. A unary call is passed to SendAsync and
 * its reply is returned. A bidirectional stream call asks the dispatcher to build a server over
 * the request and response streams, and returns the task from that server's StartAsync. If
 * creating that server fails, the failure is written to the call context as a gRPC status instead
 * of being thrown, so the call still completes.
 */
using System;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Dratavo.CloudLink.Broker.Proxy.BrokerDispatcher;

namespace Dratavo.CloudLink.Broker.Proxy
{
    internal class MessageService : Messenger.MessengerBase
    {
        private readonly BrokerDispatcher.IBrokerDispatcher _brokerDispatcher;
        private readonly ILogger<MessageService> _logger;

        public MessageService(BrokerDispatcher.IBrokerDispatcher brokerDispatcher, ILogger<MessageService> logger)
        {
            _brokerDispatcher = brokerDispatcher ?? throw new ArgumentNullException(nameof(brokerDispatcher));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [Authorize]
        public override async Task<ProtoMessage> ExchangeMessages(ProtoMessage request, ServerCallContext context)
        {
            // Exceptions from SendAsync are not caught here and reach the gRPC runtime as they
            // are.
            return await _brokerDispatcher.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);
        }

        [Authorize]
        public override Task ExchangeMessageStreams(IAsyncStreamReader<ProtoMessage> requestStream, IServerStreamWriter<ProtoMessage> responseStream, ServerCallContext context)
        {
            _logger.LogMethodEntry(nameof(ExchangeMessageStreams),
                ("Peer", context.Peer));

            // The method is not async, so this only catches exceptions thrown synchronously by
            // CreateServer or StartAsync; a fault inside the returned task goes straight to the
            // gRPC runtime.
            try
            {
                var server = _brokerDispatcher.CreateServer(requestStream, responseStream, context);
                if (server == null)
                {
                    _logger.LogError("[{methodName}] failed; server could not be created.", nameof(ExchangeMessageStreams));

                    context.Status = new Status(StatusCode.Internal, $"[{nameof(ExchangeMessageStreams)}] failed; server could not be created.");
                    return Task.CompletedTask;
                }

                // The streaming call stays open until this task completes, so its lifetime is the
                // call's lifetime.
                return server.StartAsync();
            }
            catch (RpcException e)
            {
                // An RpcException keeps its own status code and detail instead of becoming
                // Internal, and it is not logged.
                context.Status = e.Status;
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                _logger.LogError("[{methodName}] failed due to exception [{exception}].", nameof(ExchangeMessageStreams), e);

                context.Status = new Status(StatusCode.Internal, $"[{nameof(ExchangeMessageStreams)}] failed due to an internal error.");
                return Task.CompletedTask;
            }
        }
    }
}
