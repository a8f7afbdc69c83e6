using System;using System.Collections.Generic;using System.Linq;using System.Threading.Tasks;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.Services.Database.Helpers;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database;

/// <summary>
/// Provides methods for data access for roles and users
/// </summary>
public interface ISecurityDatabaseService
{
    /// <summary>
    /// Set Permissions for a role
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleId">The role ID</param>
    /// <param name="permissionViews">The Permissions for the role</param>
    void SetPermissionsForRole(ApplicationDbContext context, int roleId, List<PermissionView> permissionViews);

    /// <summary>
    /// Gets all RolePermissions stored in Database and groups them by RoleID.
    /// </summary>
    /// <returns>IGrouping<int : RoleID, RolePermission , IEnumerable>></returns>
    IEnumerable<IGrouping<int, RolePermission>> GetAllPermissionsGroupedByRoleId(ApplicationDbContext context);

    /// <summary>
    /// Gets the permissions by role names and groups them by permission type
    /// </summary>
    /// <param name="context">the DB context to interact with the database</param>
    /// <param name="roleNames">the role names to filter by</param>
    /// <returns>the role permissions grouped by permission type</returns>
    IEnumerable<IGrouping<PermissionTypes, RolePermission>> GetPermissionsByRoleNames(ApplicationDbContext context, IEnumerable<string> roleNames);

    /// <summary>
    /// Gets permissions by role ids and permission type
    /// </summary>
    /// <param name="context">the DB context to interact with the database</param>
    /// <param name="roleIds">the role ids to filter them up</param>
    /// <param name="permissionType">the permission type</param>
    /// <returns>role permissions</returns>
    IEnumerable<RolePermission> GetPermissionsByRoleIdsAndPermissionType(ApplicationDbContext context, IEnumerable<int> roleIds, PermissionTypes permissionType);

    /// <summary>
    /// Deletes Permissions for a role
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleId">The role id</param>
    Task DeletePermissionsByRoleId(ApplicationDbContext context, int roleId);

    /// <summary>
    ///     Add a list of permissions to the Database.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="permissions">The permissions to add.</param>
    void AddPermissions(ApplicationDbContext context, IEnumerable<RolePermission> permissions);

    /// <summary>
    ///     Get Security Role from the Database.
    /// </summary>
    /// <param name="roleId">The role id</param>
    /// <param name="context">a db context</param>
    /// <returns>SecurityRole</returns>
    SecurityRole GetRoleById(ApplicationDbContext context, int roleId);

    /// <summary>
    ///     Gets administrator role
    /// </summary>
    /// <param name="context"> a db context</param>
    Task<SecurityRole> GetAdministratorRole(ApplicationDbContext context);

    /// <summary>
    /// Gets the roles applying the exact name provided as a filter
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleName">the role name</param>
    /// <returns>list of roles</returns>
    IEnumerable<SecurityRole> GetRoles(ApplicationDbContext context, string roleName);

    /// <summary>
    ///     Delete a Security Role from the Database.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleId">The role id</param>
    Task DeleteRoleById(ApplicationDbContext context, int roleId);

    /// <summary>
    /// Gets the count of users for a specific role id
    /// </summary>
    /// <returns>user count per role</returns>
    int CountUsersWithRole(ApplicationDbContext context, int roleId);

    /// <summary>
    /// Count the number of users that are mapped to the specific role id via a group
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleId">the role id</param>
    /// <returns>the number of groups mapped to this role id</returns>
    int CountGroupsWithRole(ApplicationDbContext context, int roleId);

    /// <summary>
    ///     Gets total user count.
    /// </summary>
    /// <returns>user count</returns>
    int CountUsers(ApplicationDbContext context, bool? identity);

    /// <summary>
    /// Gets count of users mapped to a Role
    /// </summary>
    /// <returns>Number of users per respective Role</returns>
    Dictionary<int, int> CountUserPerRole(ApplicationDbContext context);

    /// <summary>
    ///     Gets all Security Users in Database.
    /// </summary>
    /// <returns>List&lt;SecurityUser&gt;</returns>
    List<SecurityUser> GetUsers(ApplicationDbContext context, bool? enabled, bool? identity, int? roleId, string query,
        int? ldapConnectionConfigurationId = null, string source = null);

    /// <summary>
    ///     Gets a SecurityUser based on user ID.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="userId">The user ID.</param>
    /// <returns>Returns the security user (including security role it mapped to)</returns>
    SecurityUser GetUserById(ApplicationDbContext context, int userId);

    /// <summary>
    /// Gets list of <see cref="SecurityUser"/> based on the user ID.
    /// </summary>
    /// <param name="context"> The database context <see cref="ApplicationDbContext"/></param>
    /// <param name="userIds">The user IDs for which to return the user details <see cref="IEnumerable{int}"/></param>
    /// <returns>List of <see cref="SecurityUser"/></returns>
    Task<IEnumerable<SecurityUser>> GetUsersByIdAsync(ApplicationDbContext context, IEnumerable<int> userIds);

    /// <summary>
    /// Retrieves a readonly list of user Ids that have a specified role.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleId">The unique identifier of the role to which the users must be assigned. Must be a valid existing role ID.</param>
    /// <returns>Readonly list of user Ids</returns>
    Task<IReadOnlyList<int>> GetUserIdsByRoleId(ApplicationDbContext context, int roleId);

    /// <summary>
    /// Retrieves a readonly list of user Ids that have no role assigned.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <returns>Readonly list of user Ids</returns>
    Task<IReadOnlyList<int>> GetUserIdsWithoutRoles(ApplicationDbContext context);

    /// <summary>
    /// Retrieves a readonly list of the Ids of the users who belong to all and subgroups all the specified groups.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="groupIds">Unique identifiers of the groups for user selection. Must not be null.</param>
    /// <returns>Readonly list of user Ids</returns>
    Task<IReadOnlyList<int>> GetUserIdsByGroupIds(ApplicationDbContext context, IReadOnlyList<int> groupIds);

    /// <summary>
    /// Gets a SecurityUser by External ID
    /// </summary>
    /// <param name="context">the <see cref="ApplicationDbContext"/></param>
    /// <param name="externalId">External ID</param>
    /// <param name="source">The external IDP source</param>
    /// <returns><see cref="SecurityUser"/> for the External ID</returns>
    Task<SecurityUser> GetEnabledUserByExternalIdAsync(ApplicationDbContext context, string externalId, IDPSource? source = null);

    /// <summary>
    /// Gets a SecurityUser by External ID
    /// </summary>
    /// <param name="context">the <see cref="ApplicationDbContext"/></param>
    /// <param name="externalId">External ID</param>
    /// <param name="connectionConfigurationId">The connection configuration id of user</param>
    /// <returns><see cref="SecurityUser"/> for the External ID</returns>
    Task<SecurityUser> GetSecurityUserByLdapIdAsync(ApplicationDbContext context, string externalId, int connectionConfigurationId);

    /// <summary>
    ///     Gets a SecurityUser based on userName.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="userName">The userName.</param>
    /// <returns>SecurityUser</returns>
    SecurityUser GetUserByUserName(ApplicationDbContext context, string userName);

    /// <summary>
    /// Gets a mapping of User IDs to role names for each of the specified user IDs.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="userIds">users</param>
    /// <param name="onlyDirectRole">if true mean user role mapping only</param>
    /// <returns>Mapping of User IDs to role names</returns>
    Dictionary<int, List<string>> GetUserIdRoleNameMappings(ApplicationDbContext context,
        IEnumerable<int> userIds, bool onlyDirectRole);

    /// <summary>
    /// Gets a mapping of User IDs to group names for each of the specified user IDs.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="userIds">The user IDs to map the User ID to.</param>
    /// <returns>Mapping of User IDs to group names</returns>
    Dictionary<int, List<string>> GetUserIdGroupNameMappings(ApplicationDbContext context,
        IEnumerable<int> userIds);
    /// <summary>
    /// Gets a mapping of Group IDs to role names for each of the specified group IDs.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="groupIds">The group IDs to map the role to.</param>
    /// <returns>Mapping of Group IDs to group names</returns>
    Dictionary<int, List<string>> GetGroupIdRoleNameMappings(ApplicationDbContext context,
        IEnumerable<int> groupIds);

    /// <summary>
    ///     Creates a Security Role in the Database.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="role">The SecurityRole</param>
    /// <returns>SecurityRole</returns>
    Task<SecurityRole> CreateRole(ApplicationDbContext context, SecurityRole role);

    /// <summary>
    ///     Create User in the Database.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="user">The SecurityUser</param>
    /// <returns>SecurityUser</returns>
    Task<SecurityUser> CreateUser(ApplicationDbContext context, SecurityUser user);

    /// <summary>
    ///     Create Group in the Database.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="group">The group</param>
    /// <returns>SecurityGroup</returns>
    Task<SecurityGroup> CreateGroup(ApplicationDbContext context, SecurityGroup group);

    /// <summary>
    ///     Assigns a role to a user.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="user">The user to assign the role to.</param>
    /// <param name="roleNames">List of roles</param>
    /// <returns>Async task</returns>
    Task AssignRolesToUserAsync(ApplicationDbContext context, SecurityUser user, List<string> roleNames);

    /// <summary>
    ///     Assigns a role to a user using role ids.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="user">The user to assign the role to.</param>
    /// <param name="roleIds">List of roles</param>
    /// <returns>Async task</returns>
    Task AssignRolesToUserByRoleIdAsync(ApplicationDbContext context, SecurityUser user, IEnumerable<int> roleIds);

    /// <summary>
    /// Update role mapping for a user
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="user">The user to update the role</param>
    /// <param name="addedRoleIds">List of role that needs to be assigned</param>
    /// <param name="removedRoleIds">List of role that needs to be unassigned</param>
    /// <returns>Async task</returns>
    Task UpdateRolesForUserByRoleIdAsync(ApplicationDbContext context, SecurityUser user, List<int> addedRoleIds, List<int> removedRoleIds);

    /// <summary>
    /// Assign a role to a group
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="group">the group</param>
    /// <param name="roleIds">the role IDs</param>
    /// <returns></returns>
    Task AssignRolesToGroupByRoleIdAsync(ApplicationDbContext context, SecurityGroup group, IEnumerable<int> roleIds);

    /// <summary>
    /// Update role mapping for a group
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="group">the group</param>
    /// <param name="addedRoleIds">List of role that needs to be assigned</param>
    /// <param name="removedRoleIds">List of role that needs to be unassigned</param>
    /// <returns></returns>
    Task UpdateRolesForGroupByRoleIdAsync(ApplicationDbContext context, SecurityGroup group, List<int> addedRoleIds, List<int> removedRoleIds);

    /// <summary>
    /// Disable SecurityUser in the Database.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="userIds">SecurityUser Ids</param>
    /// <returns>Sync task</returns>
    Task<IList<SecurityUser>> DisableUsers(ApplicationDbContext context, List<int> userIds);

    /// <summary>
    /// Disable SecurityUser in the Database by External ID.
    /// </summary>
    /// <param name="context">A Db Context.</param>
    /// <param name="userExternalId">The external Id of the user.</param>
    /// <param name="idpSource">The IDP Source of the user</param>
    /// <returns>The user, before anonymisation</returns>
    public Task<SecurityUser> DisableUserByExternalId(ApplicationDbContext context, string userExternalId, string idpSource);

    /// <summary>
    /// Anonymize SecurityUser in the Database.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="userIds">SecurityUser Ids</param>
    /// <param name="anonString">anonymize username</param>
    /// <returns>Sync task</returns>
    Task<IList<SecurityUser>> AnonymizeUsers(ApplicationDbContext context, List<int> userIds, string anonString);

    /// <summary>
    /// Clears the lockout on each of the listed users and returns the users that were changed. This
    /// sits apart from DisableUsers and AnonymizeUsers: unlocking leaves a user's enabled state,
    /// name and role mappings as they are, so a disabled user stays disabled after this call.
    /// Callers that want a user back in service must also enable them through the usual user update
    /// path. Taking a list lets one request unlock a batch, and the returned list is what the
    /// caller should report or audit, since ids that match no user can be absent from it. An empty
    /// id list is a valid input. Because the method takes a context and returns entities, the
    /// caller owns the context and decides when the changes are saved alongside any other work in
    /// the same unit.
    /// </summary>
    Task<IList<SecurityUser>> UnlockUsersAsync(ApplicationDbContext context, List<int> userIds);

    /// <summary>
    ///     Get a Security Role from database by user.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="userId">The user id</param>
    /// <returns>SecurityRole</returns>
    List<SecurityRole> GetRolesByUserId(ApplicationDbContext context, int userId);

    /// <summary>
    /// Get the direct roles of a user, not including roles inherited from groups.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="userId">The user id</param>
    /// <returns>SecurityRole</returns>
    Task<List<SecurityRole>> GetDirectRolesByUserId(ApplicationDbContext context, int userId);

    /// <summary>
    /// Gets the a security list by group id
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="groupId">the group id</param>
    /// <returns>the list of security roles</returns>
    Task<List<SecurityRole>> GetRolesByGroupId(ApplicationDbContext context, int groupId);

    /// <summary>
    /// Gets list of roles matching all the external IDs in the list and the source
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="source">source of the external IDs</param>
    /// <param name="externalGroupIds">the external group IDs to filter by. Any IDs that in the list that indicates the role is not matched to a role will be ignored.</param>
    /// <returns>The list of matching roles.</returns>
    Task<List<SecurityRole>> GetRolesByExternalGroupIds(ApplicationDbContext context, IDPSource source, string[] externalGroupIds);

    /// <summary>
    /// Gets the group by IDP ID
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="externalId">the external ID of the IDP group</param>
    /// <returns>the security group or null if it does not exist</returns>
    Task<SecurityGroup> GetGroupByIDPId(ApplicationDbContext context, string externalId);

    /// <summary> Get group by internal id
    /// <param name="context">a db context</param>
    /// <param name="internalId">internal id</param>
    /// <returns>a matching group or null if not exists</returns>
    Task<SecurityGroup> GetGroupByInternalId(ApplicationDbContext context, int internalId);

    /// <summary>
    /// Get the group by an External ID.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="externalId">external ID</param>
    /// <param name="source">external ID source name.</param>
    /// <param name="LdapConnectionConfigurationId">The unique identifier of the associated connection configuration, or null if you are not seeking a Ldap group.</param>
    /// <returns>a matching group or null if not exists</returns>
    Task<SecurityGroup> GetGroupByExternalIdAsync(ApplicationDbContext context, string externalId, IDPSource? source = null, int? LdapConnectionConfigurationId = null);

    /// <summary>
    /// Get list of groups by an External IDs.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="externalIds">List of external IDs</param>
    /// <param name="source">external ID source name.</param>
    /// <returns>List of matching groups</returns>
    Task<List<SecurityGroup>> GetGroupsByExternalIdsAsync(ApplicationDbContext context, IEnumerable<string> externalIds, IDPSource? source = null);

    /// <summary>
    /// Gets a security group by name filter
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="name">the group name</param>
    /// <returns>a security group or null</returns>
    Task<SecurityGroup> GetGroupByName(ApplicationDbContext context, string name);

    /// <summary>
    /// Gets all the groups that belongs to the specified source. If source is local then IDP is calculated as none.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="source">source name</param>
    /// <returns>list of matching groups</returns>
    Task<IEnumerable<SecurityGroup>> GetGroupsBySource(ApplicationDbContext context, IDPSource source);

    /// <summary>
    /// Gets groups in the database with ids match filter provided.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="groupIds">list of group ids to filter with</param>
    /// <returns></returns>
    Task<IEnumerable<SecurityGroup>> GetGroupsByIdAsync(ApplicationDbContext context, IEnumerable<int> groupIds);

    /// <summary>
    /// Get list of groups by an External IDs.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="externalIds">List of external IDs</param>
    /// <param name="ldapConnectionConfigurationId">The unique identifier of the associated connection configuration.</param>
    /// <returns>List of matching groups</returns>
    Task<List<SecurityGroup>> GetGroupsByLdapIdsAsync(ApplicationDbContext context, string[] externalIds, int ldapConnectionConfigurationId);

    /// <summary>
    /// Retrieves a page of groups that match the specified criteria and includes associated user role mappings.
    /// </summary>
    /// <remarks>This method supports filtering, sorting, and pagination for group retrieval. Use the query
    /// parameters to control which groups are returned and the order in which they appear. The associated user role
    /// mappings are included for each group in the result.</remarks>
    /// <param name="context">a db context</param>
    /// <param name="roleId">The unique identifier of the role to filter groups by. If null, groups are not filtered by role.</param>
    /// <param name="query">A search string used to filter groups by name or description. Use null or empty string to return all groups.</param>
    /// <param name="sortProperty">The name of the property to sort the results by. If null or empty, the results are returned in default
    /// order.</param>
    /// <param name="sortAsc">true to sort results in ascending order; false to sort in descending order.</param>
    /// <param name="skip">The number of items to skip before starting to return results. Used for paging.</param>
    /// <param name="take">The maximum number of groups to return. Must be greater than or equal to 0.</param>
    /// <param name="ldapConnectionConfigurationId">The unique identifier of the associated connection configuration, or null if you are not seeking a Ldap group or it is the default Ldap connection.</param>
    /// <param name="source">The source filter</param>
    /// <returns>A paginated collection of groups, including associated user role mappings, that match the specified criteria.</returns>
    Task<PaginatedItems<SecurityGroup>> GetGroupsAsync(ApplicationDbContext context, int? roleId,
        string query, string sortProperty, bool sortAsc, int skip, int take, int? ldapConnectionConfigurationId = null, string source = null);

    /// <summary>
    /// Deletes a group from the db
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="group">the group</param>
    Task DeleteGroupAsync(ApplicationDbContext context, SecurityGroup group);

    /// <summary>
    /// Deletes multiple groups from the database based on the specified group IDs and source names.
    /// Returns a list of the groups that were deleted.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="groupIds">the group ids</param>
    /// <param name="sources">the sources</param>
    /// <returns>list of the security groups that were deleted</returns>
    Task<List<SecurityGroup>> DeleteGroupsByIdAsync(ApplicationDbContext context, int[] groupIds, string[] sources);

    /// <summary>
    /// Assigns user to groups
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="user">the user</param>
    /// <param name="groups">the groups</param>
    /// <returns>async task</returns>
    Task AssignUserToGroups(ApplicationDbContext context, SecurityUser user, List<SecurityGroup> groups);

    /// <summary>
    /// Assigns user to groups by the groups external ids
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="user">the user</param>
    /// <param name="groupExternalIds">the group external ids</param>
    /// <returns>async task</returns>
    Task AssignUserToGroupsByGroupExternalIds(ApplicationDbContext context, SecurityUser user,
        List<string> groupExternalIds);

    /// <summary>
    /// Adds existing LDAP groups and deletes any other associations.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="user">a user</param>
    /// <param name="groupExternalIds">External (LDAP) Group IDs</param>
    /// <param name="ldapConnectionConfigurationId">The unique identifier of the associated connection configuration.</param>
    Task ReassignUserToLdapExternalGroupsAsync(ApplicationDbContext context, SecurityUser user, IEnumerable<string> groupExternalIds, int ldapConnectionConfigurationId);

    /// <summary>
    /// Associates one LDAP group with multiple existing users, deletes any other associations.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="group">the group</param>
    /// <param name="usersExternalIds">External (typically LDAP) user IDs</param>
    /// <param name="ldapConnectionConfigurationId">The unique identifier of the associated connection configuration.</param>
    Task ReassignUsersToLdapExternalGroupAsync(ApplicationDbContext context, SecurityGroup group, IEnumerable<string> usersExternalIds, int ldapConnectionConfigurationId);

    /// <summary>
    /// Gets list of groups by the user ID. Returns empty list for none.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="userId">the user ID</param>
    /// <returns>list of groups</returns>
    Task<IEnumerable<SecurityGroup>> GetGroupsByUserIdAsync(ApplicationDbContext context, int userId);

    /// <summary>
    /// Gets device groups user can access per role
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleIds">Role identifiers to filter device groups with.</param>
    /// <returns>Dictionary containing list of device group identifiers per role identifier</returns>
    Dictionary<int, List<int>> GetDeviceGroupsUserPerRoles(ApplicationDbContext context, IReadOnlyList<int> roleIds);

    /// <summary>
    /// Gets device group user can access per given role identifiers.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleIds">Role identifiers to filter device groups with.</param>
    /// <returns>List of device group identifiers.</returns>
    List<int> GetRootDeviceGroupsByRoleIds(ApplicationDbContext context, IReadOnlyList<int> roleIds);

    ///<summary>
    /// Gets role Ids that have access to all device groups based on the given role Ids.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleIds">Role identifiers to filter.</param>
    /// <returns>List of role identifiers.</returns>
    IReadOnlyList<int> GetRoleIdsWithAccessToAllDeviceGroups(ApplicationDbContext context, IReadOnlyList<int> roleIds);

    /// <summary>
    /// Updates device groups for a given role.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleId">Role identifier.</param>
    /// <param name="deviceGroupIds">Device group identifiers to be assigned to a role.</param>
    /// <returns>List of device group identifiers that have been updated.</returns>
    Task<List<int>> UpdateRoleDeviceGroupsAsync(ApplicationDbContext context, int roleId, IReadOnlyList<int> deviceGroupIds);

    /// <summary>
    /// Computes unique user name
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="userName">the user name</param>
    /// <returns>the unique user name</returns>
    Task<string> ComputeUniqueUserNameAsync(ApplicationDbContext context, string userName);

    /// <summary>
    /// Updates device types for a given role.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleId">Role identifier.</param>
    /// <param name="deviceTypeIds">Device type identifiers to be assigned to a role.</param>
    Task UpdateRoleDeviceTypesAsync(ApplicationDbContext context, int roleId, IReadOnlyList<int> deviceTypeIds);

    /// <summary>
    /// Updates last modified for a given role.
    /// </summary>
    Task UpdateRoleLastModifiedAsync(ApplicationDbContext context, SecurityRole role, DateTimeOffset lastModified);

    /// <summary>
    /// Gets device types user can access per role
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleIds">Role identifiers to filter device types with.</param>
    /// <returns>Dictionary containing list of device type identifiers per user role</returns>
    Dictionary<int, List<int>> GetDeviceTypesPerUserRoles(ApplicationDbContext context, IReadOnlyList<int> roleIds);

    /// <summary>
    /// Gets device types user can access per given role identifiers.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleIds">Role identifiers to filter device types with.</param>
    /// <returns>List of device types identifiers.</returns>
    List<int> GetRootDeviceTypesByRoleIds(ApplicationDbContext context, IReadOnlyList<int> roleIds);

    /// <summary>
    /// Gets permissions by role id.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="roleId">Role identifier to filter with.</param>
    /// <returns>Permissions, device groups and device types respectively.</returns>
    Task<(IReadOnlyList<RolePermission>, IReadOnlyList<int>, IReadOnlyList<int>)> GetPermissionsByRoleIdAsync(ApplicationDbContext context, int roleId);

    /// <summary>
    /// Set Permissions for an API Client
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="apiClientId">The API Client ID</param>
    /// <param name="permissionViews">The Permissions for the API Client</param>
    Task SetPermissionsForApiClientAsync(ApplicationDbContext context, int apiClientId, List<PermissionView> permissionViews);

    /// <summary>
    /// Gets permissions by API client ID.
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="clientId">API client identifier to filter permissions with.</param>
    /// <returns>Dictionary containing permission type and associated red/write permissions.</returns>
    Task<Dictionary<PermissionTypes, FunctionPermissions>> GetPermissionsByApiClientIdAsync(ApplicationDbContext context, string clientId);

    /// <summary>
    /// Upsert a group with external ID from external idp
    /// .e.g.: Upsert group with external ID from LDAP
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="group">the group</param>
    /// <returns>The security group result</returns>
    Task<SecurityGroup> UpsertExternalGroupAsync(ApplicationDbContext context, SecurityGroup group);

    /// <summary>
    /// Upsert a user with external ID from external idp
    /// .e.g.: Upsert user with external ID from LDAP
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="user">the user</param>
    /// <returns>The security user</returns>
    Task<SecurityUser> UpsertExternalUserAsync(ApplicationDbContext context, SecurityUser user);

    /// <summary>
    /// Get external group by specific IDP Source
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="source">the IDP source</param>
    /// <param name="connectionId">the LDAP connection configuration ID</param>
    /// <returns>List of Iceberg Groups</returns>
    Task<List<SecurityGroup>> GetExternalGroupAsync(ApplicationDbContext context, IDPSource? source, int? connectionId);

    /// <summary>
    /// Get external users by specific IDP Source
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="onlyActive">flag to filter active users only</param>
    /// <param name="source">IDP Source</param>
    /// <param name="connectionId">the LDAP connection configuration ID</param>
    /// <returns>List of Iceberg Users</returns>
    Task<List<SecurityUser>> GetExternalUsersAsync(ApplicationDbContext context, bool onlyActive, IDPSource? source, int? connectionId);

    /// <summary>
    /// Get roles that match the specified external identifiers (in the case of LDAP, this is the CN).
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="externalIds">A collection of external role identifier strings to filter the roles by.</param>
    /// <returns>List of Iceberg roles</returns>
    Task<List<SecurityRole>> GetRolesByExternalIdsAsync(ApplicationDbContext context, string[] externalIds);

    /// <summary>
    /// Check if specified properties are used in charts
    /// </summary>
    /// <param name="context">A Db Context.</param>
    /// <param name="propertyNames">Collection of property names.</param>
    /// <returns>Task of bool</returns>
    Task<bool> CheckIfPropertiesUsedInChartsAsync(ApplicationDbContext context, List<string> propertyNames);

    /// <summary>
    /// Deletes specified properties that are used while customizing device properties for users.
    /// </summary>
    /// <param name="context">A Db Context.</param>
    /// <param name="propertyNames">Collection of properties to be deleted.</param>
    /// <returns>Task</returns>
    public Task DeletePropertiesFromPreferencesAsync(ApplicationDbContext context, List<string> propertyNames);

    /// <summary>
    /// Updates the LastEffectiveRoleListChange property for users with the specified user IDs.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="userIds">The collection of user identifiers for which to update LastEffectiveRoleListChange.</param>
    /// <returns>The number of users that were updated.</returns>
    Task<int> UpdateLastEffectiveRoleListChangeByUserId(ApplicationDbContext context, IReadOnlyList<int> userIds);
}
