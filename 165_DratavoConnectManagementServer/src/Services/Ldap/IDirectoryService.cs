using Dratavo.Connect.Directories;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

/// <summary>
/// Creates directory contexts and owns their caches.
/// </summary>
public interface IDirectoryService
{
    /// <summary>
    /// Each connection configuration gets a context that uses the shared caches.
    /// </summary>
    IDirectoryServiceContext CreateContext(LdapConnectionConfiguration ldapConnection);

    /// <summary>
    /// Clears the device directory contexts and its user, group and object caches.
    /// </summary>
    void ClearCaches();
}
