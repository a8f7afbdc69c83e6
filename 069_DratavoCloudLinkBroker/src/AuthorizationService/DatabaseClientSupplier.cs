using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.IdentityServer4.Models;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.TelnoNex.Persistence.Abstractions;
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Broker.AuthorizationService
{
    /// <summary>
    /// Builds the token client of a CloudLink agent from its database record; the token names the agent.
    /// </summary>
    internal sealed class DatabaseClientSupplier
    {
        private readonly IEntityStore _entityStore;
        private readonly AuthorizationServiceConfiguration _configuration;

        public DatabaseClientSupplier(IEntityStore entityStore, AuthorizationServiceConfiguration configuration)
        {
            _entityStore = entityStore ?? throw new ArgumentNullException(nameof(entityStore));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// The store call runs synchronously, and an already completed task is returned.
        /// </summary>
        public Task<Client> FindClientById(string clientId)
        {
            var agent = _entityStore.GetCloudLinkAgentCollection().SingleOrDefaultByClientId(clientId)?.Data;
            // An agent with no stored secret hash is treated as unknown and gets no client.
            if (agent == null || string.IsNullOrWhiteSpace(agent.ClientSecretHash))
            {
                return Task.FromResult<Client>(null);
            }

            // The Name claim carries the agent's Identifier, not its client id.
            return Task.FromResult(AuthorizationServiceUtils.CreateClient(
                agent.ClientId,
                agent.ClientSecretHash,
                _configuration.Audience,
                new[] { new Claim(ClaimTypes.Name, agent.Identifier) },
                _configuration.AccessTokenLifetimeSeconds));
        }
    }
}
