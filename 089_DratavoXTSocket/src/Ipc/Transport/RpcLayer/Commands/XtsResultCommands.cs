/*
 * Binds request types to server calls. Each command reports through GetRequestType which
 * RequestType it serves, and ExecuteAsync forwards the calling consumer to the matching
 * IRequestServer method, returning that method's XTSResponse. Only GetInfoCommand reads its
 * arguments string, deserializing it into a list of Request before calling the server. The other
 * commands ignore arguments entirely.
 */
using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands
{
    internal class GetInfoCommand : ICommand
    {
        private readonly ILogger<GetInfoCommand> logger;
        private IRequest.IRequestServer server;
        private IDeserializer deserializer;

        public GetInfoCommand(IRequest.IRequestServer server, IDeserializer deserializer, ILogger<GetInfoCommand> logger = null)
        {
            this.server = server;
            this.deserializer = deserializer;
            this.logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<GetInfoCommand>.Instance;

        }

        public RequestType GetRequestType()
        {
            return RequestType.GetInfo;
        }

        /// <summary>
        /// Deserializer.Try returns null for null input, invalid JSON or the JSON literal null. In
        /// each of those cases the server is not called, a warning is logged and null is returned.
        /// </summary>
        public async Task<XTSResponse> ExecuteAsync(string arguments, Consumer consumer)
        {
            // Expects a JSON array of Request objects, as the client's GetInfo produces with
            // JsonConvert.SerializeObject.
            var request = this.deserializer.Try<System.Collections.Generic.List<Request>>(arguments);
            XTSResponse response = null;
            if (request != null)
            {
                response = await this.server.GetInfo(request, consumer).ConfigureAwait(false);
            }
            else
            {
                this.logger.LogWarning("Could not deserialize requests {arguments}", arguments);
            }

            return response;
        }
    }

    internal class ConnectAckCommand : ICommand
    {
        private IRequest.IRequestServer server;

        public ConnectAckCommand(IRequest.IRequestServer server)
        {
            this.server = server;
        }

        public RequestType GetRequestType()
        {
            return RequestType.ConnectAck;
        }

        /// <summary>
        /// Arguments are not used here; the consumer carries the connection that sent the query.
        /// </summary>
        public async Task<XTSResponse> ExecuteAsync(string arguments, Consumer consumer)
        {
            return await this.server.ConnectAck(consumer).ConfigureAwait(false);
        }
    }

    internal class GetMetadataCommand : ICommand
    {
        private IRequest.IRequestServer server;

        public GetMetadataCommand(IRequest.IRequestServer server)
        {
            this.server = server;
        }

        public RequestType GetRequestType()
        {
            return RequestType.GetMetadata;
        }

        /// <summary>
        /// Arguments are ignored; only the consumer is forwarded.
        /// </summary>
        public async Task<XTSResponse> ExecuteAsync(string arguments, Consumer consumer)
        {
            return await this.server.GetMetadata(consumer).ConfigureAwait(false);
        }
    }

    internal class GetSchemaCommand : ICommand
    {
        private IRequest.IRequestServer server;

        public GetSchemaCommand(IRequest.IRequestServer server)
        {
            this.server = server;
        }

        public RequestType GetRequestType()
        {
            return RequestType.GetSchema;
        }

        /// <summary>
        /// Arguments are ignored; only the consumer is forwarded.
        /// </summary>
        public async Task<XTSResponse> ExecuteAsync(string arguments, Consumer consumer)
        {
            return await this.server.GetSchema(consumer).ConfigureAwait(false);
        }
    }

    internal class GetSocketVersionCommand : ICommand
    {
        private IRequest.IRequestServer server;

        public GetSocketVersionCommand(IRequest.IRequestServer server)
        {
            this.server = server;
        }

        public RequestType GetRequestType()
        {
            return RequestType.GetSocketVersion;
        }

        /// <summary>
        /// Arguments are ignored; only the consumer is forwarded.
        /// </summary>
        public async Task<XTSResponse> ExecuteAsync(string arguments, Consumer consumer)
        {
            return await this.server.GetSocketVersion(consumer).ConfigureAwait(false);
        }
    }
}
