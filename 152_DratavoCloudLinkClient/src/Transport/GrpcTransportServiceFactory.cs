/*
 * Builds one gRPC transport service per agent identifier. All of them share a single callback,
 * while the serializer and messenger client suppliers are bound to each identifier.
 */
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.Logger;
using Dratavo.CloudLink.Abstractions.Transport;
using System;

namespace Dratavo.CloudLink.Client.Transport
{
    public sealed class GrpcTransportServiceFactory : ITransportServiceFactory
    {
        private readonly SerializerSupplier _serializerSupplier;
        private readonly MessengerClientSupplier _messengerClientSupplier;
        private readonly ITransportCallback _transportCallback;
        public GrpcTransportServiceFactory(
            SerializerSupplier serializerSupplier,
            MessengerClientSupplier messengerClientSupplier,
            ITransportCallback transportCallback)
        {
            _serializerSupplier = serializerSupplier ?? throw new ArgumentNullException(nameof(serializerSupplier));
            _messengerClientSupplier = messengerClientSupplier ?? throw new ArgumentNullException(nameof(messengerClientSupplier));
            _transportCallback = transportCallback ?? throw new ArgumentNullException(nameof(transportCallback));
        }
        public ITransportService Create(string agentIdentifier)
        {
            if (string.IsNullOrWhiteSpace(agentIdentifier))
            {
                throw new ArgumentException(nameof(agentIdentifier));
            }

            // The lambdas capture agentIdentifier and run only when the transport first needs a
            // serializer or client, so a supplier failure surfaces on the first request rather
            // than here.
            return new GrpcTransportService(agentIdentifier, () => _serializerSupplier(agentIdentifier), () => _messengerClientSupplier(agentIdentifier), _transportCallback);
        }
    }
}
