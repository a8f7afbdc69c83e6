/*
 * Manages stored LDAP connection configurations: listing, fetching, adding, updating and removing
 * them, activating or deactivating one, testing connection health, and supplying default schemas
 * per directory provider. Except for Init and GetDefaultSchemas, every member works through a
 * database context passed in by the caller.
 */
using Dratavo.Connect.Common.Directories;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities.Directories;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

public interface ILdapConfigurationManager
{
    /// <summary>
    /// Stores a reference to the security service
    /// </summary>
    void Init(ISecurityService securityService);
    Task<bool> IsActiveAsync(ApplicationDbContext context, int id);
    /// <summary>
    /// Returns the configuration that was activated, so the caller does not need a second lookup.
    /// </summary>
    Task<LdapConnectionConfiguration> ActivateAsync(ApplicationDbContext context, int id);
    /// <summary>
    /// Takes no id, so it acts on whichever configuration is currently active rather than on one
    /// the caller picks.
    /// </summary>
    Task DeactivateAsync(ApplicationDbContext context);
    Task<List<LdapConnectionConfiguration>> GetAllAsync(ApplicationDbContext context);
    Task<LdapConnectionConfiguration> GetAsync(ApplicationDbContext context, int? id = null);
    Task<LdapConnectionConfiguration> AddAsync(ApplicationDbContext context, LdapUpdateDirectoryView ldapConnection);
    Task<LdapConnectionConfiguration> UpdateAsync(ApplicationDbContext context, int id, LdapUpdateDirectoryView ldapConnection);
    Task RemoveAsync(ApplicationDbContext context, int id);
    Dictionary<DirectoriesProviderType, LdapSchemaDefaultView> GetDefaultSchemas();
    Task<DirectoryConnectionHealthState> TestAsync(ApplicationDbContext dbContext, int? id = null);
}
