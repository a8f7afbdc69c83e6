/*
 * Builds directory contexts for an LDAP connection configuration. Connections with an agent id go
 * to the injected factory, and all others go to a local table of factories keyed by provider type.
 * The constructor reads the group-cache expiry in minutes from MSParameterInfo and passes the same
 * span to the injected factory. It also defers creating the shared user-group cache until the
 * first Active Directory context needs it, so every such context built here shares one cache
 * instance. ClearCaches empties both caches without forcing the lazy one into existence.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Reflection;
using Dratavo.Connect.Common.Directories;
using Dratavo.Connect.Directories;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Serilog;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Utilities;

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    public class DirectoryService : IDirectoryService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);

        /// <summary>
        /// Filled once by RegisterContextFactories during construction and holds only an
        /// ActiveDirectory entry, so the indexer in CreateContext throws KeyNotFoundException for
        /// any other provider type that has no agent id.
        /// </summary>
        private Dictionary<DirectoriesProviderType, Func<LdapConnectionConfiguration, IDirectoryServiceContext>> contextFactories;
        /// <summary>
        /// Lazy so the cache is built only when an Active Directory context first asks for it;
        /// ClearCaches relies on IsValueCreated to avoid building it.
        /// </summary>
        private readonly Lazy<DirectoryUserGroupsCache> activeDirectoryUserGroupsCache;

        //Cloud Link
        private ICloudLinkDirectoryContextFactory CloudLinkDirectoryContextFactory { get; set; }

        public DirectoryService(ICloudLinkDirectoryContextFactory cloudLinkDirectoryContextFactory)
        {
            // For example, a setting of 30 gives a 30-minute expiry to both the local cache and
            // the injected factory's cache.
            var directoryCacheExpiration = TimeSpan.FromMinutes(MSParameterInfo.LdapUserGroupCacheExpirationMinutes);
            activeDirectoryUserGroupsCache = Dratavo.Utilities.Lazy.Create(() => new DirectoryUserGroupsCache(directoryCacheExpiration));
            // Must run before any CreateContext call, because CreateContext indexes the table this
            // fills.
            RegisterContextFactories();
            CloudLinkDirectoryContextFactory = cloudLinkDirectoryContextFactory;
            CloudLinkDirectoryContextFactory.UseUserGroupCache(directoryCacheExpiration);
        }

        #region - IAccessDirectoryService Implementation -

        /// <summary> Creates a Directory Context to use for selection and authentication. </summary>
        public IDirectoryServiceContext CreateContext(LdapConnectionConfiguration ldapConnection)
        {
            if (ldapConnection == null)
            {
                throw new ArgumentNullException(nameof(ldapConnection));
            }


            try
            {
                // A set agent id takes priority over ProviderType. The loaded agent object must
                // also be present, or the call fails with InvalidStateException carrying
                // CloudLinkInvalidAgent.
                if (ldapConnection.CloudLinkAgentId != null)
                {
                    if (ldapConnection.CloudLinkAgent == null)
                    {
                        Log.Error($"Cloud Link Agent is not populated");
                        throw new InvalidStateException(ErrorCode.CloudLinkInvalidAgent);
                    }

                    return CloudLinkDirectoryContextFactory.CreateContext(ldapConnection);
                }

                return contextFactories[ldapConnection.ProviderType](ldapConnection);
            }
            catch (Exception ex)
            {
                // Logs the connection name, then rethrows with throw; so callers get the original
                // exception and stack trace, including the InvalidStateException above.
                Log.Error(ex, "Failed to create directory context for connection {LdapConnectionName}", ldapConnection?.Name ?? "");
                throw;
            }
        }

        #endregion

        #region - Internal Methods -

        private void RegisterContextFactories()
        {
            contextFactories = new Dictionary<DirectoriesProviderType, Func<LdapConnectionConfiguration, IDirectoryServiceContext>>
            {
                { DirectoriesProviderType.ActiveDirectory, ldapConnection => new ActiveDirectoryContext(ldapConnection, activeDirectoryUserGroupsCache.Value) }
            };
        }

        public void ClearCaches()
        {
            // Clears only a cache that already exists, so clearing never allocates one.
            if(activeDirectoryUserGroupsCache.IsValueCreated)
            {
                activeDirectoryUserGroupsCache.Value?.Clear();
            }

            CloudLinkDirectoryContextFactory?.ClearCache();
        }

        #endregion
    }
}
