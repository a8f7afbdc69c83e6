using Microsoft.AspNetCore.Http;
using Dratavo.IoT.Common.Directories;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.IoT.ManagementServer.WebEntities.Directories;

namespace Dratavo.IoT.ManagementServer.Services.Ldap;

public interface ILdapConfigurationManager
{
    /// <summary>
    /// Receives the security service after construction. ILdapService has a matching Init.
    /// </summary>
    void Init(ISecurityService securityService);

    /// <summary>
    /// Reports whether the connection with this id is the active one.
    /// </summary>
    Task<bool> IsActiveAsync(ApplicationDbContext context, int id);

    /// <summary>
    /// Activates the specified directory connection by updating its status and persisting the change in the database and
    /// settings file.
    /// </summary>
    /// <param name="context">The database context used to access and update directory connection data. Cannot be null.</param>
    /// <param name="id">The unique identifier of the directory connection to activate. Must refer to an existing connection.</param>
    /// <returns>A task that represents the asynchronous operation of enabling the directory connection. The task result contains the LDAP connection configuration for the activated directory.</returns>
    Task<LdapConnectionConfiguration> ActivateAsync(ApplicationDbContext context, int id);
    /// <summary>
    /// Takes no id, because it acts on the currently active connection.
    /// </summary>
    Task DeactivateAsync(ApplicationDbContext context);

    /// <summary>
    /// Returns every stored connection, active or not.
    /// </summary>
    Task<List<LdapConnectionConfiguration>> GetAllAsync(ApplicationDbContext context);
    /// <summary>
    /// If id is not specified, then returns the currently active Ldap Configuration
    /// </summary>
    /// <param name="context"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    Task<LdapConnectionConfiguration?> GetAsync(ApplicationDbContext context, int? id = null);

    /// <summary>
    /// Returns the stored configuration built from the submitted view.
    /// </summary>
    Task<LdapConnectionConfiguration> AddAsync(ApplicationDbContext context, LdapUpdateDirectoryView ldapConnection);

    /// <summary>
    /// Replaces the connection identified by id with the values in the view.
    /// </summary>
    Task<LdapConnectionConfiguration> UpdateAsync(ApplicationDbContext context, int id, LdapUpdateDirectoryView ldapConnection);

    /// <summary>
    /// Removes the connection with this id.
    /// </summary>
    Task RemoveAsync(ApplicationDbContext context, int id);

    /// <summary>
    /// Default schema per provider type, keyed so that each provider appears once.
    /// </summary>
    Dictionary<DirectoriesProviderType, LdapSchemaDefaultView> GetDefaultSchemas();

    /// <summary>
    /// The id is optional here, as it is in GetAsync.
    /// </summary>
    Task<DirectoryConnectionHealthState> TestAsync(ApplicationDbContext dbContext, int? id = null);
}
