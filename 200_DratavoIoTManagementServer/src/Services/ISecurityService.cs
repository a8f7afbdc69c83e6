/*
 * Declares the user, role, group, password and preference operations of the security service as
 * one contract. Almost every member takes an ApplicationDbContext from the caller, so the caller
 * chooses which context each call uses. Init hands in the settings service and the graph provider
 * after construction rather than through constructor parameters. Users, roles and groups can be
 * found by internal integer id, by external id paired with an IDPSource, or by an LDAP connection
 * configuration id, which is how records from external identity sources line up with local ones.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.Services.Communication;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.UserEntities;

namespace Dratavo.IoT.ManagementServer.Services;

public interface ISecurityService
{
    /// <summary>
    /// Supplies the settings service and graph provider through a call rather than the constructor;
    /// no other member of this contract takes either of them as a parameter.
    /// </summary>
    void Init(ISettingsService settingsService, IGraphProvider graphProvider);
    /// <summary>
    /// Builds mappings from role names and is synchronous, while the API client variant below is
    /// asynchronous and keyed by a client id string.
    /// </summary>
    PermissionAccessMappings GetAllPermissionAccessMappingsForRoles(ApplicationDbContext context, IList<string> roleNames);
    Task<PermissionAccessMappings> GetAllPermissionAccessMappingsForApiClientAsync(ApplicationDbContext context, string clientId);
    
    /// <summary>
    /// UpdateRole also takes a userId that CreateRole does not, and both return the resulting
    /// UserRoleView.
    /// </summary>
    Task<UserRoleView> CreateRole(ApplicationDbContext context, string name, RolePermissionsView rolePermissionsView);
    Task<UserRoleView> UpdateRole(ApplicationDbContext context, int roleId, RolePermissionsView rolePermissionsView, int userId);
    /// <summary>
    /// DeleteRole and RenameRole take the context as their last parameter, unlike most members
    /// here, where it comes first.
    /// </summary>
    Task DeleteRole(int roleId, ApplicationDbContext dbContext);
    Task RenameRole(int roleId, string name, ApplicationDbContext context);
    /// <summary>
    /// roleName defaults to null; this lookup is synchronous and returns a List, while the external
    /// id lookups below are asynchronous.
    /// </summary>
    List<SecurityRole> GetRoles(ApplicationDbContext context, string roleName = null);
    SecurityRole GetRoleById(ApplicationDbContext context, int roleId);
    Task<List<SecurityRole>> GetRolesByExternalIdsAsync(ApplicationDbContext context, string[] externalIds);
    /// <summary>
    /// The group-based lookup pairs the external group ids with an IDPSource, whereas
    /// GetRolesByExternalIdsAsync takes the ids alone.
    /// </summary>
    Task<List<SecurityRole>> GetRolesByExternalGroupIds(ApplicationDbContext context, IDPSource source, string[] externalGroupIds);

    Task<UserView> AddUser(ApplicationDbContext context, UserView inputUser);
    Task AddSecurityUser(ApplicationDbContext context, SecurityUser inputUser);
    /// <summary>
    /// The bulk operations for disabling, anonymizing and unlocking take arrays of internal user
    /// ids, while DisableUserByExternalId works on a single user found by external id and source,
    /// and returns that user.
    /// </summary>
    Task DisableUsers(ApplicationDbContext context, int[] userIds);
    Task<SecurityUser> DisableUserByExternalId(ApplicationDbContext context, string userExternalId, IDPSource source);
    Task AnonymizeUsers(ApplicationDbContext context, int[] userIds);
    Task UnlockUsersAsync(ApplicationDbContext context, int[] userIds);
    /// <summary>
    /// identity is a nullable flag here and in GetAllUsers, so null is a third value, distinct from
    /// both true and false.
    /// </summary>
    UsersRoleInfoView GetUsersRoleInfo(ApplicationDbContext context, bool? identity);
    /// <summary>
    /// Filters on nullable enabled, identity and roleId values and a free-text query, and sorts by
    /// a property and direction passed as strings; the LDAP connection id and source filters
    /// default to null.
    /// </summary>
    Task<IEnumerable<UserView>> GetAllUsers(ApplicationDbContext context, bool? enabled, bool? identity, int? roleId, string query, string sort,
        string direction, int? ldapConnectionConfigurationId = null, string source = null);
    Task<UserView> GetUserByUserId(ApplicationDbContext context, int userId);
    /// <summary>
    /// Of the two overloads, this one starts from a userId and a context and is asynchronous, while
    /// the next compares an already-loaded user and its effective roles against dateTime
    /// synchronously, with no context.
    /// </summary>
    Task<bool> CheckUserPermissionsAreUpToDate(ApplicationDbContext context, int userId, DateTimeOffset dateTime);
    bool CheckUserPermissionsAreUpToDate(SecurityUser user, IReadOnlyList<SecurityRole> effectiveUserRoles, DateTimeOffset dateTime);
    /// <summary>
    /// Returns the effective roles together with an unnamed bool in one tuple.
    /// </summary>
    Task<(List<SecurityRole>, bool)> GetUserEffectiveRoles(ApplicationDbContext context, SecurityUser user);
    
    Task<SecurityUser> GetSecurityUserById(ApplicationDbContext context, int userId, bool throwIfProblem = true);
    Task<SecurityUser> GetSecurityUserByIdentityId(ApplicationDbContext context, string externalId);
    Task<SecurityRole[]> GetUserRolesByExternalIdAsync(ApplicationDbContext context, string externalId, IDPSource source);
    Task<SecurityUser> GetSecurityUserByLdapIdAsync(ApplicationDbContext context, string externalId, int connectionId);
    Task<SecurityUser> UpsertSecurityUserByIDPId(ApplicationDbContext context, SecurityUser securityUser, IDPSource source);
    /// <summary>
    /// The result is a named tuple of IsValid, IsLocked and user, so the caller reads the lock
    /// state separately from validity.
    /// </summary>
    Task<(bool IsValid, bool IsLocked, SecurityUser user)> AuthenticateLocalUserAsync(ApplicationDbContext context, string userName, string password);
    /// <summary>
    /// The three password paths differ in their inputs: SetAnyUserPassword takes a UserView plus
    /// currentUserId, ResetPassword takes a target userId and the new password, and ChangePassword
    /// also requires the username and the current password.
    /// </summary>
    Task SetAnyUserPassword(ApplicationDbContext context, UserView userView, int currentUserId);
    Task ResetPassword(ApplicationDbContext context, int userId, string newPassword);
    Task ChangePassword(ApplicationDbContext context, int currentUserId, string username, string currentPassword, string newPassword);
    /// <summary>
    /// Returns a sequence of PasswordRequirementCode values rather than a bool, so more than one
    /// unmet requirement can be reported at once.
    /// </summary>
    IEnumerable<PasswordRequirementCode> ValidatePassword(ApplicationDbContext context, string password);
    Task UpdateUserInfo(ApplicationDbContext context, UserView updatedUser);
    Task UpdateSecurityUser(ApplicationDbContext context, SecurityUser updatedUser);
    IEnumerable<UserPreferencesView> GetUserPreferences(ApplicationDbContext databaseContext, int userId);
    /// <summary>
    /// Preferences arrive as a string-to-string dictionary, keyed by property name.
    /// </summary>
    Task UpdateUserPreferences(ApplicationDbContext databaseContext, int userId, IDictionary<string, string> propertyListDic);
    Task<bool> CheckIfPropertiesUsedInChartsAsync(ApplicationDbContext context, List<string> propertyNames);
    Task DeletePropertiesFromPreferencesAsync(ApplicationDbContext context, List<string> propertyNames);
    Task<string> GetUserDataAsCSV(ApplicationDbContext context, int userId);
    Task AddRole(ApplicationDbContext context, SecurityRole securityRole);
    MeasurementSystem? GetUserPreferredMeasurementSystem(ApplicationDbContext dbContext, int userId);
    
    Task<SecurityGroup> UpsertSecurityGroupByIDPId(ApplicationDbContext context, SecurityGroup securityGroup);
    Task AssignAdminRoleToIdentityUser(ApplicationDbContext context, string identityUserId);
    
    Task<IEnumerable<SecurityGroup>> GetIdentityGroupsAsync(ApplicationDbContext context, IDPSource source);
    Task<SecurityGroup> GetGroupByIdentityIdAsync(ApplicationDbContext context, string id);
    Task<List<SecurityGroup>> GetGroupByExternalIdsAsync(ApplicationDbContext context, IEnumerable<string> ids, IDPSource? source);
    
    Task<List<SecurityGroup>> GetGroupsByLdapIdsAsync(ApplicationDbContext context, string[] externalIds, int ldapConnectionConfigurationId);
    Task<SecurityGroup> GetGroupByInternalIdAsync(ApplicationDbContext context, int internalId);
    Task<SecurityGroup> GetGroupByNameAsync(ApplicationDbContext context, string name);
    /// <summary>
    /// The user variant takes a List&lt;int&gt; of role ids, while the group variant below accepts
    /// any IEnumerable&lt;int&gt;.
    /// </summary>
    Task AssignRolesToUserByRoleIdAsync(ApplicationDbContext context, SecurityUser user, List<int> roleIds);
    Task AssignRolesToGroupByRoleIdAsync(ApplicationDbContext context, SecurityGroup group, IEnumerable<int> roleIds);
    
    Task<bool> DeleteGroupByExternalIdAsync(ApplicationDbContext context, string externalId);
    Task AssignUserToGroups(ApplicationDbContext context, SecurityUser user, List<SecurityGroup> groups);

    Task AssignUserToGroupsByExternalIds(ApplicationDbContext context, SecurityUser user, List<string> groupExternalIds);
    
    /// <summary>
    /// Both reassign methods work within one LDAP connection: this one takes a user and external
    /// group ids, and the next takes a group and external user ids.
    /// </summary>
    Task ReassignUserToLdapExternalGroupsAsync(ApplicationDbContext context, SecurityUser user, IEnumerable<string> groupExternalIds, int ldapConnectionConfigurationId);
    
    Task ReassignUsersToLdapExternalGroupAsync(ApplicationDbContext context, SecurityGroup group, IEnumerable<string> userExternalIds, int ldapConnectionConfigurationId);

    Task<IEnumerable<SecurityRole>> GetDirectSecurityRolesForUser(ApplicationDbContext context, int userId);
    Task<IEnumerable<SecurityGroup>> GetSecurityGroupsForUser(ApplicationDbContext context, SecurityUser user);
    Task<IEnumerable<SecurityRole>> GetSecurityRolesForGroup(ApplicationDbContext context, SecurityGroup group);

    Task UpdateRolesForUsersOrGroupsAsync(ApplicationDbContext context, int currentUserId, UpdateRolesView updateRolesView);
    /// <summary>
    /// Pages with skip and take and sorts by a property name with a bool for ascending, returning
    /// PaginatedItems, whereas GetAllUsers takes its direction as a string and has no paging.
    /// </summary>
    Task<PaginatedItems<UserGroupView>> GetGroupsAsync(ApplicationDbContext context, int? roleId, string query, string sortProperty,
        bool sortAsc, int skip, int take, int? ldapConnectionConfigurationId = null, string source = null);
    Task<SecurityGroup> CreateGroup(ApplicationDbContext context, UserGroupInputView groupInputView);
    Task UpdateGroup(ApplicationDbContext context, UserGroupUpdateView groupView);
    Task DeleteGroups(ApplicationDbContext context, int[] groupIds);
    
    /// <summary>
    /// roleIds defaults to null in both external upserts.
    /// </summary>
    Task<SecurityGroup> UpsertExternalGroupAsync(ApplicationDbContext context, SecurityGroup group, IEnumerable<int> roleIds = null);
    Task<SecurityUser> UpsertExternalUserAsync (ApplicationDbContext context, SecurityUser user, IEnumerable<int> roleIds = null);
    
    /// <summary>
    /// Both external listings accept a nullable source and connectionId, and GetExternalUsersAsync
    /// also takes onlyActive.
    /// </summary>
    Task<List<SecurityGroup>> GetExternalGroupAsync(ApplicationDbContext context, IDPSource? source, int? connectionId);
    Task<List<SecurityUser>> GetExternalUsersAsync(ApplicationDbContext context, bool onlyActive, IDPSource? source, int? connectionId);

    Task UpdateSecurityUserOnLogin(ApplicationDbContext context, int userId);
}
