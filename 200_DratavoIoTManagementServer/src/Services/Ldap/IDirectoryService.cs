using Dratavo.IoT.Common.Directories;
using Dratavo.IoT.Directories;
using Dratavo.IoT.Directories.Models;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.IoT.ManagementServer.WebEntities.Directories;

namespace Dratavo.IoT.ManagementServer.Services.Ldap;

/// <summary>
/// Directory service in Model Server is a singleton.
/// <br/>
/// This service provides clean cache for all Directory related Services
/// </summary>
public interface IDirectoryService
{
    /// <summary>
    /// Same signature as the factory's CreateContext. This service is documented as a singleton.
    /// </summary>
    IDirectoryServiceContext CreateContext(LdapConnectionConfiguration ldapConnection);

    /// <summary>
    /// Clears the caches of all directory-related services, per the type's summary.
    /// </summary>
    void ClearCaches();
}
