/*
 * Serves as IdentityServer's client store by passing every lookup straight to a ClientSupplier
 * delegate.
 */
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.IdentityServer4.Models;
using Dratavo.IdentityServer4.Stores;
using System;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Broker.AuthorizationService
{
    internal sealed class ClientsStore : IClientStore
    {
        private readonly ClientSupplier _clientSupplier;

        public ClientsStore(ClientSupplier clientSupplier)
        {
            _clientSupplier = clientSupplier ?? throw new ArgumentNullException(nameof(clientSupplier));
        }

        /// <summary>
        /// No caching or validation happens here, and the registered supplier decides both.
        /// </summary>
        public Task<Client> FindClientByIdAsync(string clientId)
        {
            return _clientSupplier(clientId);
        }
    }
}
