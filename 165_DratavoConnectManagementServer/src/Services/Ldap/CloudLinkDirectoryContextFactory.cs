/*
 * Creates Cloud Link directory contexts and owns the user-group cache they share.
 * UseUserGroupCache must be called first. It defers building the cache until an Active Directory
 * context needs it, and CreateContext then hands that one instance to every Active Directory
 * context while other provider types get none. ClearCache empties the cache only if it was ever
 * built.
 */
using Serilog;
using System;
using Dratavo.Connect.CloudLinkIntegration;
using Dratavo.Connect.Common.Directories;
using Dratavo.Connect.Directories;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Utilities;

#pragma warning disable 618

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    public class CloudLinkDirectoryContextFactory : ICloudLinkDirectoryContextFactory
    {
        private Lazy<DirectoryUserGroupsCache> userGroupsCache;

        public CloudLinkDirectoryContextFactory(ICloudLinkConnectionFactory cloudLinkConnectionFactory)
        {
            CloudLinkConnectionFactory = cloudLinkConnectionFactory;
        }

        private ICloudLinkConnectionFactory CloudLinkConnectionFactory { get; }

        public void UseUserGroupCache(TimeSpan expiration)
        {
            // Calling this again replaces the lazy holder, so later contexts get a new cache while
            // existing ones keep the old one.
            userGroupsCache = Lazy.Create(() => new DirectoryUserGroupsCache(expiration));
        }

        public IDirectoryServiceContext CreateContext(LdapConnectionConfiguration ldapConnection)
        {
            // Fails with InvalidStateException before contacting anything when the agent has no
            // ClaId.
            if (string.IsNullOrEmpty(ldapConnection.CloudLinkAgent.ClaId))
            {
                throw new InvalidStateException(WebEntities.ErrorCode.CloudLinkAgentIsNotConfigured, $"CLA {ldapConnection.CloudLinkAgent.Name} is not yet configured");
            }

            return new CloudLinkDirectoryContext(CloudLinkConnectionFactory, ldapConnection,
                ldapConnection.ProviderType.IsOfTypeOrTest(DirectoriesProviderType.ActiveDirectory)
                    ? userGroupsCache.Value
                    : null);
        }


        public void ClearCache()
        {
            if (!userGroupsCache.IsValueCreated)
            {
                return;
            }

            userGroupsCache.Value?.Clear();
        }
    }
}
