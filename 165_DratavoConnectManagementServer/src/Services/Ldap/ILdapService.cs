using Dratavo.Connect.Directories.Models;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities.Directories;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

/// <summary>
/// Authenticates users against LDAP and imports users and groups into the local database.
/// </summary>
public interface ILdapService
{
    /// <summary>
    /// Manages the stored connection configurations this service uses.
    /// </summary>
    ILdapConfigurationManager ConfigurationManager { get; }
    /// <summary>
    /// Initializes ldap from configuration
    /// </summary>
    void Init(ISecurityService securityService);

    /// <summary>
    /// Find a user and check its password. If it is accepted by the Ldap service,
    /// create the user in the local database. If it exists, set selected field with
    /// database value and sync groups if UseLdapGroups is set.
    /// </summary>
    /// <returns>Null if credentials are not accepted.</returns>
    Task<SecurityUser?> TryAuthenticateSyncWithDbUserAsync(ApplicationDbContext dbContext, string username, string password);

    /// <summary>
    /// If there is an existing user in the database, sync groups if UseLdapGroups is set.
    /// </summary>
    /// <param name="user">This reference will not be modified.</param>
    /// <param name="groupsOnly">If it is true, sync the groups only.</param>
    Task SyncUserWithLdapAsync(ApplicationDbContext dbContext, SecurityUser user, bool groupsOnly = false);

    /// <summary>
    /// Deactivates the existing active ldap configuration and activates a new one.
    /// </summary>
    /// <param name="context">Source context</param>
    /// <param name="ldapConnectionId">Id of a metadata entry to be loaded and activated.</param>
    /// <returns>The loaded metadata entry.</returns>
    /// <exception cref="NullReferenceException">Thrown if metadata entry isn't found by <paramref name="ldapConnectionId"/>.</exception>
    Task<LdapConnectionConfiguration> ActivateDirectoryConnectionAsync(ApplicationDbContext context, int ldapConnectionId);

    /// <summary>
    /// Deactivates any active ldap configuration.
    /// </summary>
    /// <param name="context">Source context.</param>
    Task DeactivateDirectoryConnectionAsync(ApplicationDbContext context);

    /// <summary>
    /// Searches users using the LDAP directory service.
    /// </summary>
    /// <param name="dbContext">Source context</param>
    /// <param name="expression">Expression to search.</param>
    /// <param name="directoryId">Optional parameter to request results from a specific ldap configuration.</param>
    /// <returns>List of search results.</returns>
    Task<List<UserPrincipal>> SearchUsersAsync(ApplicationDbContext dbContext, string expression, int? directoryId = null);

    /// <summary>
    /// Searches groups using the LDAP directory service.
    /// </summary>
    /// <param name="dbContext">Source context</param>
    /// <param name="expression">Expression to search.</param>
    /// <param name="directoryId">Optional parameter to request results from a specific ldap configuration.</param>
    /// <returns>List of search results.</returns>
    Task<List<GroupPrincipal>> SearchGroupsAsync(ApplicationDbContext dbContext, string expression, int? directoryId = null);

    /// <summary>
    /// Imports users from the directory service.
    /// </summary>
    /// <param name="dbContext">Source context</param>
    /// <param name="usersImportViews">Collection of users to be imported.</param>
    Task ImportUsersAsync(ApplicationDbContext dbContext, IReadOnlyList<LdapUsersImportView> usersImportViews);

    /// <summary>
    /// Imports groups from the directory service.
    /// </summary>
    /// <param name="dbContext">Source context</param>
    /// <param name="groupImportForms">Collection of users to be imported.</param>
    Task ImportGroupsAsync(ApplicationDbContext dbContext, IReadOnlyList<LdapGroupsImportView> groupImportForms);
}
