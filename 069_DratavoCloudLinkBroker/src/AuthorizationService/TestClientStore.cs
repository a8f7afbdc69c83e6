using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.IdentityServer4.Models;
using Dratavo.IdentityServer4.Stores;
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Broker.AuthorizationService
{
    /// <summary>
    /// The single client of TestAuthorizationServiceConfiguration, used instead of the database.
    /// </summary>
    internal sealed class TestClientStore : IClientStore
    {
        private readonly TestAuthorizationServiceConfiguration _testConfiguration;
        private readonly AuthorizationServiceConfiguration _configuration;

        public TestClientStore(TestAuthorizationServiceConfiguration testConfiguration, AuthorizationServiceConfiguration configuration)
        {
            _testConfiguration = testConfiguration ?? throw new ArgumentNullException(nameof(testConfiguration));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public Task<Client> FindClientByIdAsync(string clientId)
        {
            // The id must match exactly and with case. Any other id gets null, so only the
            // configured client exists.
            if (clientId != _testConfiguration.ClientId)
            {
                return Task.FromResult<Client>(null);
            }

            return Task.FromResult(AuthorizationServiceUtils.CreateClient(
                _testConfiguration.ClientId,
                _testConfiguration.ClientSecret.Sha256(),
                _configuration.Audience,
                new[] { new Claim(ClaimTypes.Name, _testConfiguration.Name ?? _testConfiguration.ClientId) },
                _configuration.AccessTokenLifetimeSeconds));
        }
    }
}
