/*
 * Forwards security token calls to a remote endpoint through an injected transport service. Each
 * method hands its request to the transport's RequestResponse overload with a lambda that selects
 * the matching member of IRemoteSecurityTokenServiceContext. The action is therefore named by that
 * member rather than by a string, and each method returns whatever the transport yields,
 * unchanged.
 */
using Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens.Responses;
using Dratavo.CloudLink.Abstractions.SecurityTokens;
using Dratavo.CloudLink.Abstractions.Transport;
using System;

namespace Dratavo.CloudLink.Client.SecurityTokens
{
    /// <summary>
    ///     Represents a remote security token service context.
    /// </summary>
    /// <seealso cref="Dratavo.CloudLink.Abstractions.SecurityTokens.IRemoteSecurityTokenServiceContext" />
    public class RemoteSecurityTokenServiceContext : IRemoteSecurityTokenServiceContext
    {
        private readonly ITransportService _transport;

        /// <summary>
        ///     Initializes a new instance of the <see cref="RemoteSecurityTokenServiceContext"/> class.
        /// </summary>
        /// <param name="transport">The transport service.</param>
        /// <exception cref="System.ArgumentNullException">transport.</exception>
        public RemoteSecurityTokenServiceContext(ITransportService transport)
        {
            // A null transport fails construction at once rather than on the first call.
            _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        }

        /// <inheritdoc/>
        public Guid CreateSecurityTokenServiceContext(CreateSecurityTokenServiceContextRequest request)
        {
            return _transport.RequestResponse<CreateSecurityTokenServiceContextRequest, Guid, IRemoteSecurityTokenServiceContext>(request, ds => ds.CreateSecurityTokenServiceContext);
        }

        /// <inheritdoc/>
        public IssueTokenResponse IssueToken(IssueTokenRequest request)
        {
            // This follows the same pattern as the method above, and only the request type,
            // response type and selected member differ.
            return _transport.RequestResponse<IssueTokenRequest, IssueTokenResponse, IRemoteSecurityTokenServiceContext>(request, ds => ds.IssueToken);
        }
    }
}
