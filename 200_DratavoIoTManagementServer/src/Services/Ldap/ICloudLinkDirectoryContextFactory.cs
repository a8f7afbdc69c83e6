using Dratavo.IoT.Directories;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.IoT.ManagementServer.Services.Ldap;

/// <summary>
/// The cache expiration is set separately from context creation, through UseUserGroupCache.
/// </summary>
public interface ICloudLinkDirectoryContextFactory
{
    /// <summary>
    /// Use distributed cache if redis is configured.
    /// Otherwise will fall back to static memory cache.
    /// </summary>
    /// <param name="expiration">Expiration value where default is equals to <see cref="LdapConnectionConfiguration.CredentialsCacheRefreshPeriodMin"/> setting</param>
    void UseUserGroupCache(TimeSpan expiration);

    /// <summary>
    /// Builds a directory context for the given connection configuration.
    /// </summary>
    IDirectoryServiceContext CreateContext(LdapConnectionConfiguration ldapConnection);

    /// <summary>
    /// Clears the cache configured by UseUserGroupCache.
    /// </summary>
    void ClearCache();
}
