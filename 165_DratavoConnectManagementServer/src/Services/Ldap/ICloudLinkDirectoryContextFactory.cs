using Dratavo.Connect.Directories;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

/// <summary>
/// Factory to create device directories contexts that read through cloud link.
/// </summary>
public interface ICloudLinkDirectoryContextFactory
{
    /// <summary>
    /// Read-through cache configuration for group membership lookups on InMemoryLdapDirectory contexts.
    /// </summary>
    void UseUserGroupCache(TimeSpan expiration);

    /// <summary>
    /// Builds a directory context that reads through the cloud link for this connection.
    /// </summary>
    IDirectoryServiceContext CreateContext(LdapConnectionConfiguration ldapConnection);

    /// <summary>
    /// Clears the device directories contexts and its user, group and object caches.
    /// </summary>
    void ClearCache();
}
