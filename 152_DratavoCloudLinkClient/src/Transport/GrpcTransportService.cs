/*
 * Carries a typed request to a remote agent over gRPC and returns its typed reply. RequestResponse
 * checks the action name and request, then ExchangeMessages wraps the request and its action in a
 * TransportRequest and serializes it into the payload of a ProtoMessage addressed through
 * attributes. It sends that message through the Messenger client and deserializes the reply
 * payload as a TransportResponse. It then copies the reply attributes onto that response and
 * reports it to the callback before returning it. The serializer and client are built from their
 * suppliers on the first exchange.
 */
using Google.Protobuf.Collections;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.Logger;
using Dratavo.CloudLink.Abstractions.Transport;
using Dratavo.NetStandard.Abstractions;
using System;
using System.Linq;

namespace Dratavo.CloudLink.Client.Transport
{
    internal sealed class GrpcTransportService : ITransportService
    {
        private readonly string _agentIdentifier;
        /// <summary>
        /// Lazy in its default thread-safe mode runs each supplier at most once, on first use, so
        /// construction creates neither the serializer nor the client.
        /// </summary>
        private readonly Lazy<IBinarySerializer> _serializer;
        private readonly Lazy<Messenger.MessengerClient> _client;
        private readonly ITransportCallback _transportCallback;
        public GrpcTransportService(string agentIdentifier, Func<IBinarySerializer> serializerSupplier, Func<Messenger.MessengerClient> clientSupplier, ITransportCallback transportCallback)
        {
            if (clientSupplier is null)
            {
                throw new ArgumentNullException(nameof(clientSupplier));
            }

            if (serializerSupplier is null)
            {
                throw new ArgumentNullException(nameof(serializerSupplier));
            }

            _agentIdentifier = string.IsNullOrWhiteSpace(agentIdentifier) ? throw new ArgumentException(nameof(agentIdentifier)) : agentIdentifier;
            _serializer = new Lazy<IBinarySerializer>(serializerSupplier);
            _client = new Lazy<Messenger.MessengerClient>(clientSupplier);
            _transportCallback = transportCallback ?? throw new ArgumentNullException(nameof(transportCallback));
        }

        public TransportResponse<TResponse> RequestResponse<TRequest, TResponse>(string remoteAction, TRequest request, RequestDeliveryType requestDeliveryType)
        {
            if (string.IsNullOrWhiteSpace(remoteAction))
            {
                throw new ArgumentException(nameof(remoteAction));
            }

            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            return ExchangeMessages<TRequest, TResponse>(remoteAction, request, requestDeliveryType);
        }

        private TransportResponse<TResponse> ExchangeMessages<TRequest, TResponse>(string remoteAction, TRequest request, RequestDeliveryType requestDeliveryType)
        {
            var protoMessage = new ProtoMessage();
            protoMessage.Attributes.Add("DeliveryType", requestDeliveryType.ToString());
            protoMessage.Attributes.Add("To", _agentIdentifier);
            // Each call gets a fresh GUID in N format, which is 32 hex digits with no hyphens.
            protoMessage.Attributes.Add("MessageId ", Guid.NewGuid().ToString("N"));
            var transportRequest = new TransportRequest<TRequest>
            {
                Action = remoteAction,
                Request = request
            };
            protoMessage.Payload = Google.Protobuf.ByteString.CopyFrom(_serializer.Value.Serialize(transportRequest));
            var responseMessage = _client.Value.ExchangeMessages(protoMessage);
            // The deserializer returns an object, so a payload that deserializes to another type
            // fails at this cast.
            var result = (TransportResponse<TResponse>)_serializer.Value.Deserialize(typeof(TransportResponse<TResponse>), responseMessage.Payload.ToByteArray());
            // A null attribute collection leaves Attributes null rather than an empty dictionary.
            result.Attributes = responseMessage.Attributes?.ToDictionary(x => x.Key, x => x.Value);
            // The callback sees the result only after its attributes have been set.
            _transportCallback.OnTransportResponse(result);
            return result;
        }
    }
}
