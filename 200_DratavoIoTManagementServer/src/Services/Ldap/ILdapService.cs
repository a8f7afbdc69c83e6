using Dratavo.IoT.Directories.Models;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.IoT.ManagementServer.WebEntities.Directories;

namespace Dratavo.IoT.ManagementServer.Services.Ldap;

/// <summary>
/// Synchronizes and authenticates users and groups.
/// </summary>
public interface ILdapService
{
    /// <summary>
    /// Exposes the configuration manager, so connection management is reachable through this
    /// service as well.
    /// </summary>
    ILdapConfigurationManager ConfigurationManager { get; }

    /// <summary>
    /// Receives the security service after construction, like ILdapConfigurationManager.Init.
    /// </summary>
    void Init(ISecurityService securityService);

    /// <summary>
    /// Checks if user is authenticated on any Active Directory
    /// </summary>
    /// <param name="dbContext">Database Context (actually this context object is disposed after this method finishes so please
    ///     don't keep its references to future use</param>
    /// <param name="username"></param>
    /// <param name="password"></param>
    /// <returns></returns>
    Task<SecurityUser?> TryAuthenticateSyncWithDbUserAsync(ApplicationDbContext dbContext, string username, string password);

    /// <summary>
    /// Synchronizes a user with the active LDAP service.
    /// </summary>
    /// <param name="dbContext"></param>
    /// <param name="user">The user to synchronize</param>
    /// <param name="groupsOnly">If true, synchronize the groups. Otherwise, synchronize all synchronous user properties and the groups.</param>
    Task SyncUserWithLdapAsync(ApplicationDbContext dbContext, SecurityUser user, bool groupsOnly = false);

    /// <summary>
    /// Activates the specified directory connection by updating its status and persisting the change in the database and
    /// settings file.
    /// </summary>
    /// <param name="context">The database context used to access and update directory connection data. Cannot be null.</param>
    /// <param name="ldapConnectionId">The unique identifier of the directory connection to activate. Must refer to an existing connection.</param>
    /// <returns>A task that represents the asynchronous operation of enabling the directory connection. The task result contains the LDAP connection configuration for the activated directory.</returns>
    Task<LdapConnectionConfiguration> ActivateDirectoryConnectionAsync(ApplicationDbContext context, int ldapConnectionId);

    /// <summary>
    /// Takes no id, because it deactivates whichever connection is currently active.
    /// </summary>
    Task DeactivateDirectoryConnectionAsync(ApplicationDbContext context);
    
    /// <summary>
    /// Search for users.
    /// </summary>
    /// <param name="dbContext"></param>
    /// <param name="expression">
    /// The expression that will be used to find users.
    /// If it does not contain a wildcard, one will be added at the end.
    /// </param>
    /// <param name="directoryId">If null, use the active default directory connection.</param>
    /// <returns>A list of user principals.</returns>
    Task<List<UserPrincipal>> SearchUsersAsync(ApplicationDbContext dbContext, string expression, int? directoryId = null);

    /// <summary>
    /// Search for groups.
    /// </summary>
    /// <param name="dbContext"></param>
    /// <param name="expression">
    /// The expression that will be used to find groups.
    /// If it does not contain a wildcard, one will be added at the end.
    /// </param>
    /// <param name="directoryId">If null, use the active default directory connection.</param>
    /// <returns>A list of group principals.</returns>
    Task<List<GroupPrincipal>> SearchGroupsAsync(ApplicationDbContext dbContext, string expression, int? directoryId = null);

    /// <summary>
    /// Import users from the directory into the DRATAVO IoT Management Server database.
    /// </summary>
    /// <param name="dbContext"></param>
    /// <param name="usersImportViews"></param>
    Task ImportUsersAsync(ApplicationDbContext dbContext, IReadOnlyList<LdapUsersImportView> usersImportViews);

    /// <summary>
    /// Import groups from the directory into the DRATAVO IoT Management Server database.
    /// </summary>
    /// <param name="dbContext"></param>
    /// <param name="groupImportForms"></param>
    Task ImportGroupsAsync(ApplicationDbContext dbContext, IReadOnlyList<LdapGroupsImportView> groupImportForms);
}
