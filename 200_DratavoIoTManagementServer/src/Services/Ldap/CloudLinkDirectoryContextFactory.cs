/*
 * Builds directory-service contexts that reach a directory through a CloudLink agent. Connections
 * whose agent has no ClaId are refused. EntraID connections share one user-groups cache, which is
 * created on first use with the expiration given to UseUserGroupCache. Other providers get a
 * context without a cache. UseUserGroupCache must run before an EntraID context is created or
 * ClearCache is called, since both read the field it sets.
 */
using System;
using Dratavo.IoT.CloudLinkIntegration;
using Dratavo.IoT.CloudLinkIntegration.Proxy;
using Dratavo.IoT.Common.Directories;
using Dratavo.IoT.Directories;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Services.Ldap;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.Utilities;

namespace Dratavo.IoT.ManagementServer.Services.Ldap;

public class CloudLinkDirectoryContextFactory : ICloudLinkDirectoryContextFactory
{
    /// <summary>
    /// The cache object is only constructed when an EntraID context first reads Value.
    /// </summary>
    private Lazy<DirectoryUserGroupsCache> userGroupsCache;

    public CloudLinkDirectoryContextFactory(ICloudLinkConnectionFactory cloudLinkConnectionFactory)
    {
        CloudLinkConnectionFactory = cloudLinkConnectionFactory;
    }

    private ICloudLinkConnectionFactory CloudLinkConnectionFactory { get; }

    public void UseUserGroupCache(TimeSpan expiration)
    {
        userGroupsCache = Lazy.Create<DirectoryUserGroupsCache>(() => new(expiration));
    }

    public IDirectoryServiceContext CreateContext(LdapConnectionConfiguration ldapConnection)
    {
        // A null or empty ClaId means the agent was never set up, so no context is built for it.
        if (string.IsNullOrEmpty(ldapConnection.CloudLinkAgent.ClaId))
        {
            throw new InvalidStateException(
                ErrorCode.CLADirectory_CloudLinkAgentNotConfigured,
                $"CLA {ldapConnection.CloudLinkAgent.Name} is not yet configured"
            );
        }

        if (ldapConnection.ProviderType.IsOfTypeOrTest(DirectoriesProviderType.EntraID))
            return new CloudLinkDirectoryContext(CloudLinkConnectionFactory, ldapConnection, userGroupsCache.Value);
        return new CloudLinkDirectoryContext(CloudLinkConnectionFactory, ldapConnection);
    }

    public void ClearCache()
    {
        // Returns early if the cache was never built, so clearing never creates an empty cache
        // just to clear it.
        if (!userGroupsCache.IsValueCreated)
        {
            return;
        }

        userGroupsCache.Value?.Clear();
    }
}
