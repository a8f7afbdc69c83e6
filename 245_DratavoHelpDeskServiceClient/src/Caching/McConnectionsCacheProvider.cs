/*
 * Keeps an in-memory map of MC connections keyed by id. The map is loaded in full on first use,
 * then kept current by data-source change messages and by on-demand refreshes, all under the
 * shared SyncRoot reader-writer lock. A separate per-connection refresh timestamp decides when
 * GetMcVersion asks the service to refresh one connection using the caller's identity or token.
 * Population and change messages use a built-in service identity instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Configuration;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Service.Contracts.Account;

namespace Dratavo.HelpDesk.Service.Client.Caching
{
    public class McConnectionsCacheConfiguration
    {
        [ConfigurationSetting("McConnectionsCacheConfiguration.ConnectionRefreshTimeSpan")]
        public TimeSpan ConnectionRefreshTimeSpan { get; set; } = new TimeSpan(1, 0, 0);
    }

    public class McConnectionsCacheProvider : BaseCacheProvider<int, McConnectionModel>, IMcConnectionsCacheProvider, IMcVersionProvider
    {
        private McConnectionsCacheConfiguration CacheConfiguration { get; }

        /// <summary>
        /// UTC time of the last successful refresh made by GetMcVersion. A missing key means the
        /// connection was never refreshed, or an update reported an empty version.
        /// </summary>
        private Dictionary<int, DateTime> McConnectionsRefreshTime { get; } = new Dictionary<int, DateTime>();

        public McConnectionsCacheProvider(IServiceClientFactory serviceClientFactory, ITokenGenerator tokenGenerator, McConnectionsCacheConfiguration cacheConfiguration)
            : base(serviceClientFactory, tokenGenerator, cacheConfiguration.ConnectionRefreshTimeSpan)
        {
            CacheConfiguration = cacheConfiguration;
        }

        /// <summary>
        /// True when the id has no timestamp, or its timestamp plus ConnectionRefreshTimeSpan is in
        /// the past. For example, with one hour, a connection refreshed at 10:00 UTC counts as
        /// outdated from just after 11:00.
        /// </summary>
        private bool IsCachedConnectionOutdated(int mcConnectionId)
        {
            return !McConnectionsRefreshTime.ContainsKey(mcConnectionId) || McConnectionsRefreshTime[mcConnectionId] + CacheConfiguration.ConnectionRefreshTimeSpan < DateTime.UtcNow;
        }

        public Version GetMcVersion(int mcConnectionId, ClaimsIdentity identity, string mcToken)
        {
            // The upgradeable read lock lets this method take the write lock below without
            // releasing its read access first.
            SyncRoot.EnterUpgradeableReadLock();
            try
            {
                // Fill the MC connections cache.
                if (!PopulateMethodCalled)
                {
                    Log.Debug($"McConnections cache is unpopulated. Populating now.");
                    PopulateItemsUnderLock();
                }

                // A refresh happens only when the entry is outdated and the caller can
                // authenticate, through an identity with the required claims or a non-empty token.
                // Otherwise the cached value is returned, stale or not.
                if (IsCachedConnectionOutdated(mcConnectionId)
                    && (identity != null && identity.HasMobiControlClaims() || !string.IsNullOrEmpty(mcToken)))
                {
                    var mcConnectionsServiceClient = CreateMcConnectionsServiceClient(identity);
                    // The token is keyed by the id as an invariant-culture string, so id 42 with
                    // token t becomes {"42": t}. A null token sends no dictionary.
                    var mcTokens = mcToken == null ? null : new Dictionary<string, string>
                    {
                        { mcConnectionId.ToString(CultureInfo.InvariantCulture), mcToken }
                    };

                    McConnectionModel refreshedConnection = null;
                    try
                    {
                        // A failed request is only logged; the cached entry and its timestamp stay
                        // unchanged, so the next call tries again.
                        refreshedConnection = mcConnectionsServiceClient.RefreshAsync(mcConnectionId, mcTokens).GetAwaiter().GetResult();
                    }
                    catch (RestRequestException e)
                    {
                        Log.WarnFormat("Failed to refresh MC Connection {0}. {1}", mcConnectionId, e);
                    }

                    if (refreshedConnection != null)
                    {
                        SyncRoot.EnterWriteLock();
                        try
                        {
                            // The id returned by the service replaces the requested one for the
                            // final lookup. The timestamp is set only here, after a successful
                            // refresh.
                            mcConnectionId = refreshedConnection.Id;
                            CachedItems[refreshedConnection.Id] = refreshedConnection;
                            McConnectionsRefreshTime[refreshedConnection.Id] = DateTime.UtcNow;
                        }
                        finally
                        {
                            SyncRoot.ExitWriteLock();
                        }
                    }
                }
                // Yields null when the id is not cached or its entry is null.
                return CachedItems.ContainsKey(mcConnectionId) ? CachedItems[mcConnectionId]?.McVersion : null;
            }
            finally
            {
                SyncRoot.ExitUpgradeableReadLock();
            }
        }

        protected override void HandleDataSourceChangedMessage(IMessage message)
        {
            if (message is IMessage<int> connectionUpdatedMessage)
            {
                McConnectionChanged(connectionUpdatedMessage);
            }
        }

        private void McConnectionChanged(IMessage<int> message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            Log.TraceBegin();
            var mcConnectionId = message.TypedContent;
            // The whole change runs under the write lock, and the finally block releases it even
            // if an unexpected exception escapes.
            SyncRoot.EnterWriteLock();
            try
            {
                // Fill the MC connections cache.
                if (!PopulateMethodCalled)
                {
                    Log.Debug($"McConnections cache is unpopulated. Populating now.");
                    PopulateItemsUnderLock();
                }

                switch (message.Name)
                {
                    case "McConnection.Created":
                    case "McConnection.Updated":
                        var mcConnectionsServiceClient = CreateMcConnectionsServiceClient();
                        try
                        {
                            var mcConnection = mcConnectionsServiceClient.GetMcConnection(mcConnectionId).GetAwaiter().GetResult();
                            CachedItems[mcConnection.Id] = mcConnection;

                            // Dropping the timestamp marks the connection outdated, so the next
                            // GetMcVersion call with credentials refreshes it.
                            if (mcConnection.McVersion == null)
                            {
                                McConnectionsRefreshTime.Remove(mcConnectionId);
                            }
                        }
                        catch (RestRequestException e)
                        {
                            Log.Error("Failed to obtain the external MC Connection.", e);
                        }
                        break;

                    case "McConnection.Deleted":
                        if (CachedItems.ContainsKey(mcConnectionId))
                        {
                            CachedItems.Remove(mcConnectionId);
                        }
                        break;
                }
            }
            finally
            {
                SyncRoot.ExitWriteLock();
            }
            Log.TraceEnd();
        }

        protected override void PopulateItems()
        {
            var mcConnectionsServiceClient = CreateMcConnectionsServiceClient();
            try
            {
                // Loads every connection with a null filter and overwrites entries by id. Cached
                // entries missing from the result are kept.
                var mcConnections = mcConnectionsServiceClient.GetMcConnections(null).GetAwaiter().GetResult();
                foreach (var connection in mcConnections)
                {
                    CachedItems[connection.Id] = connection;
                }

                // Set only after a successful load, so a failed load is retried on the next
                // GetMcVersion call or change message.
                PopulateMethodCalled = true;
                Log.DebugFormat("Loaded {0} McConnections: {1}", CachedItems.Count, string.Join(",", CachedItems.Keys));
            }
            catch (RestRequestException e)
            {
                Log.Error("Failed to obtain MC Connections.", e);
            }
        }

        private IMcConnectionsService CreateMcConnectionsServiceClient(ClaimsIdentity identity = null)
        {
            // Without a caller identity, a built-in one named after this class and carrying an
            // Account claim is used to generate the token.
            if (identity == null)
            {
                identity = new ClaimsIdentity(new GenericIdentity(nameof(McConnectionsCacheProvider)));
                identity.AddClaim(new Claim("Account", "Account"));
            }

            var token = TokenGenerator.GenerateHelpDeskToken(identity);
            var client = ServiceClientFactory.CreateServiceClient<IMcConnectionsService>();
            client.Connection.ApplyToken(token);
            return client;
        }

        public override void Clear()
        {
            SyncRoot.EnterWriteLock();
            try
            {
                base.Clear();
                // Clearing the timestamps as well makes every connection outdated for the next
                // GetMcVersion call.
                McConnectionsRefreshTime.Clear();
            }
            finally
            {
                SyncRoot.ExitWriteLock();
            }
        }
    }
}
