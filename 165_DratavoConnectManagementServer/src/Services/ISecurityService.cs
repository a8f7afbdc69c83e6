using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.UserEntities;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Contract for role, user and group security across local accounts and external identity
/// providers; every data method works on the caller's database context.
/// </summary>
public interface ISecurityService
{
    /// <summary>
    /// Supplies the settings and graph dependencies after construction, so call it before any
    /// method that needs them.
    /// </summary>
    void Init(ISettingsService settingsService, IGraphProvider graphProvider);

    #region Role/Permissions methods

    /// <summary>
    /// Returns a map of every known permission to its access level, for the given role names.
    /// Combines each role's preset permissions with its custom permissions.
    /// If any permission has a conflict between the roles, the opposite is set to 'None'.
    /// </summary>
    PermissionAccessMappings GetAllPermissionAccessMappingsForRoles(ApplicationDbContext context, IList<string> roleNames);

    /// <summary>
    /// Returns the permission access mappings for the given API client.
    /// </summary>
    Task<PermissionAccessMappings> GetAllPermissionAccessMappingsForApiClientAsync(ApplicationDbContext context, string clientId);

    /// <summary>
    /// Create a security role.
    /// </summary>
    /// <param name="name">Name of the security role to be created.</param>
    /// <param name="rolePermissionsView">Permissions to be applied to the security role.</param>
    /// <returns>The new user role.</returns>
    Task<UserRoleView> CreateRole(ApplicationDbContext context, string name, RolePermissionsView rolePermissionsView);

    /// <summary>
    /// Update a security role.
    /// </summary>
    /// <param name="roleId">Id of the security role to be updated.</param>
    /// <param name="rolePermissionsView">Permissions to be applied to the security role.</param>
    /// <param name="userId">User update this role</param>
    /// <returns>The updated user role.</returns>
    Task<UserRoleView> UpdateRole(ApplicationDbContext context, int roleId, RolePermissionsView rolePermissionsView, int userId);

    /// <summary>
    /// Takes the context as its last argument, unlike most members here.
    /// </summary>
    Task DeleteRole(int roleId, ApplicationDbContext dbContext);
    Task RenameRole(int roleId, string name, ApplicationDbContext context);
    /// <summary>
    /// With roleName null the name filter is not applied.
    /// </summary>
    List<SecurityRole> GetRoles(ApplicationDbContext context, string roleName = null);
    SecurityRole GetRoleById(ApplicationDbContext context, int roleId);
    Task<List<SecurityRole>> GetRolesByExternalIdsAsync(ApplicationDbContext context, string[] externalIds);

    /// <summary>
    /// Gets <see cref="SecurityRole"/> by given IdP groups claim values of the given <see cref="IDPSource"/>.
    /// </summary>
    /// <param name="source">IdP source.</param>
    /// <param name="externalGroupIds">External values of the IdP groups claim.</param>
    /// <returns>List of <see cref="SecurityRole"/> mapped to the IdP groups claim values given.</returns>
    Task<List<SecurityRole>> GetRolesByExternalGroupIds(ApplicationDbContext context, IDPSource source, string[] externalGroupIds);

    #endregion

    #region User methods

    Task<UserView> AddUser(ApplicationDbContext context, UserView inputUser);
    Task AddSecurityUser(ApplicationDbContext context, SecurityUser inputUser);
    
    /// <summary>
    /// Takes internal ids; external users are disabled through DisableUserByExternalId with their
    /// provider source.
    /// </summary>
    Task DisableUsers(ApplicationDbContext context, int[] userIds);
    /// <summary>
    /// Returns the disabled user, so the caller can act on the matched record.
    /// </summary>
    Task<SecurityUser> DisableUserByExternalId(ApplicationDbContext context, string userExternalId, IDPSource source);
    
    /// <summary>
    /// Acts on a batch of internal user ids in one call.
    /// </summary>
    Task AnonymizeUsers(ApplicationDbContext context, int[] userIds);
    Task UnlockUsersAsync(ApplicationDbContext context, int[] userIds);
    /// <summary>
    /// The identity filter is nullable; null leaves that filter unset.
    /// </summary>
    UsersRoleInfoView GetUsersRoleInfo(ApplicationDbContext context, bool? identity);

    /// <summary>
    /// Nullable filters (enabled, identity, roleId) apply only when set; the LDAP connection id and
    /// source narrow results to externally sourced users.
    /// </summary>
    Task<IEnumerable<UserView>> GetAllUsers(ApplicationDbContext context, bool? enabled, bool? identity, int? roleId, string query,
        string sort, string direction, int? ldapConnectionConfigurationId = null, string source = null);

    Task<UserView> GetUserByUserId(ApplicationDbContext context, int userId);

    /// <summary>
    /// Retrieves the SecurityUser ID based on the IdP Session Index and issuer during logout
    /// </summary>
    Task<int?> GetSecurityUserIdByIdpSessionIndexOnLogoutAsync(ApplicationDbContext context, string idpSessionIndex, string issuer);

    /// <summary>
    /// This method checks if there is new change in user's roles or groups.
    /// If there was a change in permissions, the client is expected to refresh roles and permissions (and groups).
    /// If there was no change to permissions, the client should continue with the refresh token.
    /// </summary>
    /// <param name="userId">ID of the user</param>
    /// <param name="dateTime"><see cref="DateTimeOffset"/> that represents the creation date of the refresh token.</param>
    Task<bool> CheckUserPermissionsAreUpToDate(ApplicationDbContext context, int userId, DateTimeOffset dateTime);
    /// <summary>
    /// Overload for callers that already hold the user and its effective roles, so it does no
    /// database work of its own.
    /// </summary>
    bool CheckUserPermissionsAreUpToDate(SecurityUser user, IReadOnlyList<SecurityRole> effectiveUserRoles, DateTimeOffset dateTime);
    /// <summary>
    /// The flag reports whether any role came from a cached result rather than a fresh lookup, so
    /// callers can tell whether the permissions may be stale.
    /// </summary>
    Task<(List<SecurityRole> roles, bool isAnyCachedResultUsed)> GetUserEffectiveRoles(ApplicationDbContext context, SecurityUser user);

    /// <summary>
    /// When throwIfProblem is false, a problem with the lookup is expected to be reported through
    /// the result instead of an exception.
    /// </summary>
    Task<SecurityUser> GetSecurityUserById(ApplicationDbContext context, int userId, bool throwIfProblem = true);
    Task<SecurityUser> GetSecurityUserByIdentityId(ApplicationDbContext context, string externalId);
    /// <summary>
    /// The same external id can exist under more than one identity provider, so the source is
    /// required to pick the right user.
    /// </summary>
    Task<SecurityRole[]> GetUserRolesByExternalIdAsync(ApplicationDbContext context, string externalId, IDPSource source);

    /// <summary>
    /// LDAP ids are only unique within one connection, so the connection id is part of the key.
    /// </summary>
    Task<SecurityUser> GetSecurityUserByLdapIdAsync(ApplicationDbContext context, string externalId, int connectionId);

    /// <summary>
    /// Adds user to database and return the added user
    /// </summary>
    /// <param name="securityUser">Security user to be inserted.</param>
    /// <param name="source">IDP source of the securityUser.</param>
    Task<SecurityUser> UpsertSecurityUserByIDPId(ApplicationDbContext context, SecurityUser securityUser, IDPSource source);

    /// <summary>
    /// Authenticate a local user verifying the hashed and salted password against the stored password.
    /// Handles user lockout functionality.
    /// </summary>
    /// <param name="userName">User's user name</param>
    /// <param name="password">Plain text password</param>
    /// <returns>
    /// True if authentication was successful
    /// False otherwise (user does not exist) or (Password is incorrect)
    ///
    /// Locks user's account if the count of failed login attempts exceeds the count limit
    /// Unlocks user's account after the lockout duration if it is set 
    /// Increments the count of failed login attempts by 1 for wrong password
    /// Resets the locked out date and failed login attempts after successful login
    /// </returns>
    Task<(bool AuthenticationSucceeded, bool PasswordCheckSucceeded, SecurityUser User)> AuthenticateLocalUserAsync(
        ApplicationDbContext context, string userName, string password);

    /// <summary>
    /// This method sets any user's password.
    /// </summary>
    Task SetAnyUserPassword(ApplicationDbContext context, UserView userView, int currentUserId);

    /// <summary>
    /// This method allows password to be updated; however, doesn't require knowledge of the current password.
    /// This is intended for admins and the reset password endpoint use cases
    /// </summary>
    /// <param name="userId">ID of the user whose password is to be reset.</param>
    /// <param name="newPassword">The new password to be set.</param>
    Task ResetPassword(ApplicationDbContext context, int userId, string newPassword);

    /// <summary>
    /// Changes a user's password.
    /// </summary>
    Task ChangePassword(ApplicationDbContext context, int currentUserId, string username, string currentPassword, string newPassword);

    /// <summary>
    /// Returns every unmet password requirement, so an empty result means the password passes.
    /// </summary>
    IEnumerable<PasswordRequirementCode> ValidatePassword(ApplicationDbContext context, string password);
    Task UpdateUserInfo(ApplicationDbContext context, UserView updatedUser);
    Task UpdateSecurityUser(ApplicationDbContext context, SecurityUser updatedUser);
    IEnumerable<UserPreferencesView> GetUserPreferences(ApplicationDbContext databaseContext, int userId);
    /// <summary>
    /// Properties are given as name-to-value pairs.
    /// </summary>
    Task UpdateUserPreferences(ApplicationDbContext databaseContext, int userId, IDictionary<string, string> propertyListDic);
    Task<bool> CheckIfPropertiesUsedInChartsAsync(ApplicationDbContext context, List<string> propertyNames);
    /// <summary>
    /// Pair with CheckIfPropertiesUsedInChartsAsync to find out first whether chart preferences
    /// still refer to these properties.
    /// </summary>
    Task DeletePropertiesFromPreferencesAsync(ApplicationDbContext context, List<string> propertyNames);
    Task<string> GetUserDataAsCSV(ApplicationDbContext context, int userId);
    Task AddRole(ApplicationDbContext context, SecurityRole securityRole);
    /// <summary>
    /// Nullable because a user may have no preferred measurement system.
    /// </summary>
    MeasurementSystem? GetUserPreferredMeasurementSystem(ApplicationDbContext dbContext, int userId);

    #endregion

    #region Group methods

    /// <summary>
    /// Creates new <see cref="SecurityGroup"/> in case it doesn't exist, otherwise updates existing one.
    /// Existing group is searched by Identity Id.
    /// By default new groups are enabled in case User Group Intergration feature flag is on. Otherwise new groups are disabled.
    /// </summary>
    /// <param name="securityGroup"><see cref="SecurityGroup"/> to upsert.</param>
    Task<SecurityGroup> UpsertSecurityGroupByIDPId(ApplicationDbContext context, SecurityGroup securityGroup);

    /// <summary>
    /// Assign Administrator role to an Identity user.
    /// </summary>
    Task AssignAdminRoleToIdentityUser(ApplicationDbContext context, string identityUserId);

    /// <summary>
    /// Returns an enumerable of Security Groups
    /// </summary>
    /// <param name="context">The DB context</param>
    /// <param name="source">IdP source</param>
    /// <returns>Enumerable of security groups with all permissions</returns>
    Task<IEnumerable<SecurityGroup>> GetIdentityGroupsAsync(ApplicationDbContext context, IDPSource source);

    /// <summary>
    /// Finds a security group with all permissions, by the identity Id of its creator
    /// </summary>
    /// <param name="context">The DB context</param>
    /// <param name="id">The group identity ID</param>
    /// <returns>SecurityGroup with matching identity ID with all role IDs</returns>
    Task<SecurityGroup> GetGroupByIdentityIdAsync(ApplicationDbContext context, string id);

    /// <summary>
    /// Finds security groups with all permissions, matching the ids provided
    /// </summary>
    /// <param name="context">DatabaseContext</param>
    /// <param name="ids">Identity IDs</param>
    /// <param name="source">IDP Source of the groups</param>
    /// <returns>List of SecurityGroups with all permissions</returns>
    Task<List<SecurityGroup>> GetGroupByExternalIdsAsync(ApplicationDbContext context, IEnumerable<string> ids, IDPSource? source);

    /// <summary>
    /// Gets user group by LDAP connection Id
    /// </summary>
    /// <param name="externalIds">External Ids</param>
    /// <param name="ldapConnectionConfigurationId">LDAP connection Id</param>
    Task<List<SecurityGroup>> GetGroupsByLdapIdsAsync(ApplicationDbContext context, string[] externalIds, int ldapConnectionConfigurationId);

    /// <summary>
    /// Finds security group with all permissions, by the internal table ID
    /// </summary>
    /// <param name="context">The DB context</param>
    /// <param name="internalId">The group internal ID</param>
    /// <returns>SecurityGroup with matching internal ID with all role IDs</returns>
    Task<SecurityGroup> GetGroupByInternalIdAsync(ApplicationDbContext context, int internalId);

    /// <summary>
    /// Gets <see cref="SecurityGroup"/> by name.
    /// </summary>
    /// <param name="context">DatabaseContext</param>
    /// <param name="name">Name of the <see cref="SecurityGroup"/>.</param>
    /// <returns>Null if no group by given name is found.</returns>
    Task<SecurityGroup> GetGroupByNameAsync(ApplicationDbContext context, string name);

    /// <summary>
    /// Assign multiple roles to a user.
    /// </summary>
    Task AssignRolesToUserByRoleIdAsync(ApplicationDbContext context, SecurityUser user, List<int> roleIds);

    /// <summary>
    /// Assigns roles to the group.
    /// </summary>
    /// <param name="context">DatabaseContext</param>
    /// <param name="group">Group object to assign the roles to.</param>
    /// <param name="roleIds">List of role IDs to assign to group.</param>
    Task AssignRolesToGroupByRoleIdAsync(ApplicationDbContext context, SecurityGroup group, IEnumerable<int> roleIds);

    /// <summary>
    /// Deletes a security group by the external ID, from the database.
    /// Removes all the role assignments and user assignments to the group as well, before starting deleting the group.
    /// </summary>
    Task<bool> DeleteGroupByExternalIdAsync(ApplicationDbContext context, string externalId);

    /// <summary>
    /// Assign user to the provided groups
    /// </summary>
    Task AssignUserToGroups(ApplicationDbContext context, SecurityUser user, List<SecurityGroup> groups);

    /// <summary>
    /// Assign user to Security Groups with given identity Ids
    /// </summary>
    /// <param name="context">The <see cref="ApplicationDbContext"/></param>
    /// <param name="user">The <see cref="SecurityUser"/> user containing the user ID</param>
    /// <param name="groupExternalIds">External Ids</param>
    Task AssignUserToGroupsByExternalIds(ApplicationDbContext context, SecurityUser user, List<string> groupExternalIds);

    /// <summary>
    /// Re-assigns LDAP user to specified external LDAP groups.
    /// Removes all existing external LDAP group memberships for the user, and adds new memberships based on the provided group identifiers.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="user">The security user to be re-assigned.</param>
    /// <param name="groupExternalIds">The collection of external LDAP group identifiers to assign the user to.</param>
    /// <param name="ldapConnectionConfigurationId">connectionId to fetch groups.</param>
    Task ReassignUserToLdapExternalGroupsAsync(ApplicationDbContext context, SecurityUser user, IEnumerable<string> groupExternalIds, int ldapConnectionConfigurationId);

    /// <summary>
    /// Re-assigns LDAP users to specified external LDAP group.
    /// Removes all existing external LDAP users membership from the group, and adds new memberships based on the provided user identifiers.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="group">The security group to which users will be re-assigned.</param>
    /// <param name="userExternalIds">The collection of external LDAP user identifiers to assign the group to.</param>
    /// <param name="ldapConnectionConfigurationId">connectionId to fetch users.</param>
    Task ReassignUsersToLdapExternalGroupAsync(ApplicationDbContext context, SecurityGroup group, IEnumerable<string> userExternalIds, int ldapConnectionConfigurationId);

    /// <summary>
    /// Returns a user's direct roles (not via any group memberships)
    /// </summary>
    Task<IEnumerable<SecurityRole>> GetDirectSecurityRolesForUser(ApplicationDbContext context, int userId);

    /// <summary>
    /// Returns a user's group memberships (not security roles via those memberships)
    /// </summary>
    /// <returns>List of Security Groups</returns>
    Task<IEnumerable<SecurityGroup>> GetSecurityGroupsForUser(ApplicationDbContext context, SecurityUser user);

    /// <summary>
    /// Returns a group's security role
    /// </summary>
    /// <returns>List of roles</returns>
    Task<IEnumerable<SecurityRole>> GetSecurityRolesForGroup(ApplicationDbContext context, SecurityGroup group);
    /// <summary>
    /// The current user id is passed in with the role change, so the change can be attributed to
    /// that user.
    /// </summary>
    Task UpdateRolesForUsersOrGroupsAsync(ApplicationDbContext context, int currentUserId, UpdateRolesView updateRolesView);
    /// <summary>
    /// Uses skip and take paging with an explicit sort direction, unlike GetAllUsers, which returns
    /// everything.
    /// </summary>
    Task<PaginatedItems<UserGroupView>> GetGroupsAsync(ApplicationDbContext context, int? roleId, string query, string sortProperty,
        bool sortAsc, int skip, int take, int? ldapConnectionConfigurationId = null, string source = null);
    Task<SecurityGroup> CreateGroup(ApplicationDbContext context, UserGroupInputView groupInputView);
    Task UpdateGroup(ApplicationDbContext context, UserGroupUpdateView groupView);
    Task DeleteGroups(ApplicationDbContext context, int[] groupIds);

    /// <summary>
    /// Upserts an <see cref="SecurityGroup"/> based on external ID and source.
    /// </summary>
    /// <param name="group"><see cref="SecurityGroup"/>.</param>
    /// <param name="roleIds">List of roles to be assigned to <see cref="SecurityGroup"/>. In case null then 
    /// there will be no role assignment.</param>
    Task<SecurityGroup> UpsertExternalGroupAsync(ApplicationDbContext context, SecurityGroup group, IEnumerable<int> roleIds = null);

    /// <summary>
    /// Upserts an <see cref="SecurityUser"/> based on external ID and source.
    /// </summary>
    /// <param name="user"><see cref="SecurityUser"/>.</param>
    /// <param name="roleIds">List of roles to be assigned to <see cref="SecurityUser"/>. In case null then 
    /// there will be no role assignment.
    /// In order to remove direct role assignment pass an empty list.</param>
    Task<SecurityUser> UpsertExternalUserAsync(ApplicationDbContext context, SecurityUser user, IEnumerable<int> roleIds = null);

    /// <summary>
    /// Get list of external group.
    /// </summary>
    /// <param name="source"> can be null which means all external groups.</param>
    /// <param name="connectionId"> can be null which means no connectionId.</param>
    Task<List<SecurityGroup>> GetExternalGroupAsync(ApplicationDbContext context, IDPSource? source, int? connectionId);

    /// <summary>
    /// Get list of external user.
    /// </summary>
    /// <param name="onlyActive">true - only non-archived (disabled) users. false - all external users.</param>
    /// <param name="source"> can be null which means all external users.</param>
    /// <param name="connectionId"> can be null which means no connectionId.</param>
    Task<List<SecurityUser>> GetExternalUsersAsync(ApplicationDbContext context, bool onlyActive, IDPSource? source, int? connectionId);

    /// <summary>
    /// Sets the user's last login timestamp and count of failed attempts to 0, after a successful login. 
    /// This is used for locking users after a set number of failed attempts.
    /// </summary>
    Task UpdateSecurityUserOnLogin(ApplicationDbContext context, int userId);
    /// <summary>
    /// Acts on a set of internal user ids at once.
    /// </summary>
    Task ForceLogoutUsersAsync(ApplicationDbContext context, IEnumerable<int> userIds);
    #endregion
}
