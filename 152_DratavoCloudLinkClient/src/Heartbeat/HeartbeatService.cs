/*
 * Sends a heartbeat ping to a remote node over an injected transport service. Ping passes its
 * request, together with an expression that selects the Ping member, to GetResponse. GetResponse
 * rejects a null request, derives the remote action name from that expression through
 * RemoteAction.GetName, and returns only the Response part of the transport reply.
 */
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.Heartbeat;
using Dratavo.CloudLink.Abstractions.Transport;
using System;
using System.Linq.Expressions;

namespace Dratavo.CloudLink.Client.Heartbeat
{
    public class HeartbeatService : IHeartbeatService
    {
        private readonly ITransportService _transport;
        public HeartbeatService(ITransportService transport)
        {
            _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        }

        /// <inheritdoc/>
        public VoidResponse Ping(VoidRequest request)
        {
            return GetResponse<VoidRequest, VoidResponse>(request, _ => _.Ping);
        }

        /// <summary>
        /// Unless a caller passes another value, requests go out with the AnyNode delivery
        /// type. Ping relies on that default.
        /// </summary>
        private TResponse GetResponse<TRequest, TResponse>(TRequest request, Expression<Func<IHeartbeatService, Func<TRequest, TResponse>>> expression, RequestDeliveryType requestDeliveryType = RequestDeliveryType.AnyNode)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The transport reply is unwrapped here, so callers of Ping never see its attributes.
            return _transport.RequestResponse<TRequest, TResponse>(RemoteAction.GetName(expression), request, requestDeliveryType).Response;
        }
    }
}
