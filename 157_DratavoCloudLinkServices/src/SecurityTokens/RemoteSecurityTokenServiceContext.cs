/*
 * Keeps security token service clients on the server and hands callers a Guid that names one. All
 * state is static and shared by every instance: ConnectionMap links a configuration key to the
 * Guid of its client, and ClientCache holds the client under that Guid's string with a sliding
 * expiration. A caller first calls CreateSecurityTokenServiceContext to get the Guid, then passes
 * it to IssueToken, which looks the client up and asks it for a token with the given user
 * credentials.
 */
namespace Dratavo.CloudLink.Services.SecurityTokens
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Runtime.Caching;
    using Dratavo.CloudLink.Contracts;
    using Dratavo.CloudLink.Abstractions.LegacyContracts;
    using Dratavo.CloudLink.Contracts.SecurityTokens;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens.Requests;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens.Responses;
    using Dratavo.CloudLink.Services.Extensions;
    using Dratavo.SecurityTokens;

    #endregion

    public class RemoteSecurityTokenServiceContext : IRemoteSecurityTokenServiceContext
    {
        #region  Readonly & Static Fields

        /// <summary>
        /// Sliding window in minutes: each read of a client through the cache indexer restarts it,
        /// so a client left idle for 60 minutes is evicted.
        /// </summary>
        private static int _cacheExpirationInMinutes = 60;
        private static readonly MemoryCache ClientCache;
        private static readonly ISecurityTokenServiceClientFactory ClientFactory;
        private static readonly IDictionary<int, Guid> ConnectionMap;
        private static readonly IHostAccessValidator HostAccessValidator;

        #endregion

        /// <summary>
        /// Runs once on first use of the type; if the service locator cannot supply the factory or
        /// the validator, the type fails to initialise and every later use throws.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance",
            "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "By design")]
        static RemoteSecurityTokenServiceContext()
        {
            ClientCache = new MemoryCache("SecurityTokenServiceContextCache");
            ConnectionMap = new Dictionary<int, Guid>();
            ClientFactory = CommonServiceLocator.ServiceLocator.Current.GetInstance<ISecurityTokenServiceClientFactory>();
            HostAccessValidator =
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IHostAccessValidator>();

        }

        #region Implementation of IRemoteSecurityTokenServiceContext

        /// <summary>
        ///     Creates new security token service context.
        /// </summary>
        /// <param name="request">The <see cref="CreateSecurityTokenServiceContextRequest" />.</param>
        /// <returns>Returns an identifier of newly created <see cref="ISecurityTokenServiceClient" />.</returns>
        /// <exception cref="System.ArgumentNullException">
        ///     <paramref name="request" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="CryptographicException">Unable to configure certificate</exception>
        public Guid CreateSecurityTokenServiceContext(CreateSecurityTokenServiceContextRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (request.Configuration == null)
                throw new System.IO.InvalidDataException("Configuration object is null");

            // Locking on ConnectionMap guards the Dictionary, which is not thread-safe, and makes
            // the check-then-create sequence atomic, so concurrent requests with the same key
            // share one client.
            lock (ConnectionMap)
            {
                // Whether two requests with equal settings share a client depends on how the
                // contract type implements GetHashCode.
                var key = GetKey(request.Configuration);
                // The order of the checks matters: NotInCache reads ConnectionMap[key] and is
                // reached only when the key is known. If the key's client has expired, a new Guid
                // replaces the old one, and the old one then fails in GetClient.
                if (IsNotKnownOrWasChanged(key) || NotInCache(key))
                {
                    // The issuer host is checked only when a client is created, so a Guid returned
                    // for an existing cached client skips the check.
                    if (!HostAccessValidator.IsAccessible(request.Configuration.IssuerAddress.Host))
                        throw new ArgumentException("Access to specified server was not enabled");

                    var id = Guid.NewGuid();
                    var client = ClientFactory.CreateClient(request.Configuration.ToEntity());
                    ConnectionMap[key] = id;
                    ClientCache.Add(id.ToString(), client,
                                    new CacheItemPolicy
                                    {
                                        SlidingExpiration = TimeSpan.FromMinutes(_cacheExpirationInMinutes)
                                    });
                }
                return ConnectionMap[key];
            }
        }

        /// <summary>
        ///     Issues a new security token.
        /// </summary>
        /// <param name="request">The <see cref="IssueTokenRequest" />.</param>
        /// <returns>Returns a new <see cref="IssueTokenResponse" />.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="request" /> is <see langword="null" />.</exception>
        public IssueTokenResponse IssueToken(IssueTokenRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var credential = new System.Net.NetworkCredential
            {
                Domain = request.UserDomain,
                Password = request.UserPassword,
                UserName = request.UserName
            };
            var token = GetClient(request.Id).IssueToken(credential);
            return new IssueTokenResponse {Token = token};
        }

        #endregion

        #region  Methods

        private static ISecurityTokenServiceClient GetClient(Guid id)
        {
            var client = ClientCache[id.ToString()] as ISecurityTokenServiceClient;
            if (client == null)
            {
                // Thrown for an unknown Guid and for one whose client has expired from the cache.
                throw new ArgumentException("Invalid context identifier.");
            }
            return client;
        }

        private static int GetKey(SecurityTokenServiceClientConfiguration configuration)
        {
            return configuration.GetHashCode();
        }

        private static bool IsNotKnownOrWasChanged(int key)
        {
            return !ConnectionMap.ContainsKey(key);
        }

        private static bool NotInCache(int key)
        {
            return ClientCache[ConnectionMap[key].ToString()] == null;
        }

        #endregion
    }
}
