using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// A service that provides access to the MSC database for element with relation
/// to managing security - getting and modifying permissions as well management
/// of roles and users.
/// </summary>
public interface ISecurityDatabaseService
{
    /// <summary>
    /// Sets the permissions for a role. First deletes all the permissions for the role and then add new ones.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleId">Id of the role</param>
    /// <param name="permissionViews">Collections of permissions</param>
    void SetPermissionsForRole(ApplicationDbContext context, int roleId, List<PermissionView> permissionViews);

    #region Retrieving

    /// <summary>
    /// Retrieves all the role permissions grouped by role id.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <returns>Collection of <see cref="IGrouping{TKey,TElement}"/> with int keys (roleIds) and elements of <see cref="RolePermission"/> type.</returns>
    IEnumerable<IGrouping<int, RolePermission>> GetAllPermissionsGroupedByRoleId(ApplicationDbContext context);

    /// <summary>
    /// Retrieves all the role permissions grouped by permission type.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleNames">Collection of rolenames</param>
    /// <returns><see cref="IGrouping{TKey,TElement}"/> with keys (permission types) and elements of <see cref="RolePermission"/> type</returns>
    IEnumerable<IGrouping<PermissionTypes, RolePermission>> GetPermissionsByRoleNames(ApplicationDbContext context, IEnumerable<string> roleNames);

    /// <summary>
    /// Retrieves all permissions based on collection of roleIds and permission type.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleIds">Collections of role ids</param>
    /// <param name="permissionType">Permission type</param>
    /// <returns>Collection of <see cref="RolePermission" /></returns>
    IEnumerable<RolePermission> GetPermissionsByRoleIdsAndPermissionType(ApplicationDbContext context, IEnumerable<int> roleIds, PermissionTypes permissionType);

    #endregion

    #region Updating

    /// <summary>
    /// Deletes all the permissions for a role
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleId">Id of the role</param>
    Task DeletePermissionsByRoleId(ApplicationDbContext context, int roleId);

    /// <summary>
    /// Adds new permissions.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="permissions">Collection of permissions</param>
    void AddPermissions(ApplicationDbContext context, IEnumerable<RolePermission> permissions);

    #endregion

    #region Role Management

    /// <summary>
    /// Retrieves a role based on its id.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleId">Id of the role</param>
    /// <returns>Role <see cref="SecurityRole"/></returns>
    SecurityRole GetRoleById(ApplicationDbContext context, int roleId);

    /// <summary>
    /// Retrieves the administrator role.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <returns>Administrator role <see cref="SecurityRole"/></returns>
    Task<SecurityRole> GetAdministratorRole(ApplicationDbContext context);

    /// <summary>
    /// Retrieves a list of roles.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleName">The role name to search for</param>
    /// <returns>Collection of <see cref="SecurityRole" /></returns>
    IEnumerable<SecurityRole> GetRoles(ApplicationDbContext context, string roleName);

    /// <summary>
    /// Deletes a role based on its id
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleId">Id of the role</param>
    Task DeleteRoleById(ApplicationDbContext context, int roleId);

    /// <summary>
    /// Counts the users with a role assignment
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleId">Id of the role</param>
    /// <returns>number of users that contain the role assigned</returns>
    int CountUsersWithRole(ApplicationDbContext context, int roleId);

    /// <summary>
    /// Counts the groups with a role assignment
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleId">Id of the role</param>
    /// <returns>number of groups that contain the role assigned</returns>
    int CountGroupsWithRole(ApplicationDbContext context, int roleId);

    /// <summary>
    /// Counts the number of users based on identity
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="identity">The identity to search for (not a user name)</param>
    /// <returns>The number of users</returns>
    int CountUsers(ApplicationDbContext context, bool? identity);

    /// <summary>
    /// Counts the number of users per role assignment
    /// </summary>
    /// <param name="context">Database context</param>
    /// <returns>Dictionary in which the Key is the role id and the value is the number of users per role</returns>
    Dictionary<int, int> CountUserPerRole(ApplicationDbContext context);

    #endregion

    #region User management

    /// <summary>
    /// Retrieves users based on various filters.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="enabled">State of the user</param>
    /// <param name="identity">Identity of the user</param>
    /// <param name="roleId">User role</param>
    /// <param name="query">Search query</param>
    /// <param name="ldapConnectionConfigurationId">Ldap connection ID</param>
    /// <param name="source">Admin group source, e.g. Ldap, Google...</param>
    /// <returns>Collection of <see cref="SecurityUser"/></returns>
    List<SecurityUser> GetUsers(ApplicationDbContext context, bool? enabled, bool? identity, int? roleId, string query, int? ldapConnectionConfigurationId = null, string source = null);

    /// <summary>
    /// Retrieves a user by its Id.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userId">User Id</param>
    /// <returns>User <see cref="SecurityUser"/></returns>
    SecurityUser GetUserById(ApplicationDbContext context, int userId);

    /// <summary>
    /// Provides user id from enterprise user by idp session index.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="idpSessionIndex">IDP session index</param>
    /// <param name="issuer">Issuer</param>
    Task<int?> GetUserIdByIdpSessionIndexOnLogoutAsync(ApplicationDbContext context, string idpSessionIndex, string issuer);

    /// <summary>
    /// Retrieves collection of users by their id.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userIds">Collection of user ids</param>
    /// <returns>Collection of <see cref="SecurityUser"/></returns>
    Task<IEnumerable<SecurityUser>> GetUsersByIdAsync(ApplicationDbContext context, IEnumerable<int> userIds);

    /// <summary>
    /// Retrieves the database identifiers of the users that have the role assigned directly or by a group
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleId">Role Id</param>
    /// <returns>Collection of <see cref="SecurityUser" />Ids</returns>
    Task<IReadOnlyList<int>> GetUserIdsByRoleId(ApplicationDbContext context, int roleId);

    /// <summary>
    /// Retrieves the IDs of users that have no roles assigned neither directly nor by belonging to a group
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <returns>Collection of <see cref="SecurityUser" />Ids</returns>
    Task<IReadOnlyList<int>> GetUserIdsWithoutRoles(ApplicationDbContext context);

    /// <summary>
    /// Retrieves the user ids that are in any of the provided group database ids. For LDAP groups that have different database ids the users in them are found based on the external ids for that group
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="groupIds">Collection of group ids</param>
    /// <returns>Collection of <see cref="SecurityUser" />Ids</returns>
    Task<IReadOnlyList<int>> GetUserIdsByGroupIds(ApplicationDbContext context, IReadOnlyList<int> groupIds);

    /// <summary>
    /// Retrieves a user by its External Identification (ExternalId).
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="externalId">External Id</param>
    /// <param name="source">Source</param>
    /// <returns>User <see cref="SecurityUser"/></returns>
    /// <param name="isEnabled">User enabled in DRATAVO (ex: manually disabled by an admin)</param>
    Task<SecurityUser> GetUserByExternalIdAsync(ApplicationDbContext context, string externalId, IDPSource? source = null, bool? isEnabled = null);

    /// <summary>
    /// Retrieves a user by its LDAP id.
    /// It could return multiple users as the same LDAP id can be used in different LDAP configurations.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="externalId">External Id</param>
    /// <param name="connectionConfigurationId">LDAP Connection Configuration Id</param>
    /// <returns>User <see cref="SecurityUser"/></returns>
    Task<SecurityUser> GetSecurityUserByLdapIdAsync(ApplicationDbContext context, string externalId, int connectionConfigurationId);

    /// <summary>
    /// Retrieves a user by its user name.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userName">User name</param>
    /// <returns>User <see cref="SecurityUser"/></returns>
    SecurityUser GetUserByUserName(ApplicationDbContext context, string userName);

    /// <summary>
    /// Retrieves all the user-rolename mappings.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userIds">User Ids</param>
    /// <param name="onlyDirectRole">Get only roles that were directly assigned to the user</param>
    /// <returns>Dictionary containing user ids and role names</returns>
    Dictionary<int, List<string>> GetUserIdRoleNameMappings(ApplicationDbContext context, IEnumerable<int> userIds, bool onlyDirectRole);

    /// <summary>
    /// Retrieves the user-group mappings. The output dictionary contains the user id as the key and a list of all the groups the user belongs to
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userIds">User Ids</param>
    /// <returns>Dictionary containing user ids and group names</returns>
    Dictionary<int, List<string>> GetUserIdGroupNameMappings(ApplicationDbContext context, IEnumerable<int> userIds);

    /// <summary>
    /// Retrieves the group-rolename mappings. The output dictionary contains the the group id a s the key and a list of all the roles assigned to the group
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="groupIds">Group Ids</param>
    /// <returns>Dictionary containing group ids and role names</returns>
    Dictionary<int, List<string>> GetGroupIdRoleNameMappings(ApplicationDbContext context, IEnumerable<int> groupIds);

    /// <summary>
    /// Creates a role.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="role">Role</param>
    /// <returns>Created role</returns>
    Task<SecurityRole> CreateRole(ApplicationDbContext context, SecurityRole role);

    /// <summary>
    /// Creates a user.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="user">User</param>
    /// <returns>Created user</returns>
    Task<SecurityUser> CreateUser(ApplicationDbContext context, SecurityUser user);

    /// <summary>
    /// Creates a group.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="group">Group</param>
    /// <returns>Created Group</returns>
    Task<SecurityGroup> CreateGroup(ApplicationDbContext context, SecurityGroup group);

    /// <summary>
    /// Assigns roles to a user. This methods replaces the previous assigned roles, by first clearing all the assigned roles and then assigning the new ones.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="user">User</param>
    /// <param name="roleNames">Role names to assign</param>
    Task AssignRolesToUserAsync(ApplicationDbContext context, SecurityUser user, List<string> roleNames);
        
    /// <summary>
    /// Assigns roles to a user. This methods replaces the previous assigned roles, by first clearing all the assigned roles and then assigning the new ones.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="user">User</param>
    /// <param name="roleIds">Role ids to assign</param>
    Task AssignRolesToUserByRoleIdAsync(ApplicationDbContext context, SecurityUser user, IEnumerable<int> roleIds);

    /// <summary>
    /// Adds or removes roles for a user based on the roleIds given
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="user">User</param>
    /// <param name="addedRoleIds">The roleIds to be added to the user, will be inserted in the DB if theydo not exist already</param>
    /// <param name="removedRoleIds">The roleIds to be removed from the user, will be removed in the DB if they exist</param>
    Task UpdateRolesForUserByRoleIdAsync(ApplicationDbContext context, SecurityUser user, List<int> addedRoleIds, List<int> removedRoleIds);

    /// <summary>
    /// Assigns roles to a group. This methods replaces the previous assigned roles, by first clearing all the assigned roles and then assigning the new ones.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="group">Group</param>
    /// <param name="roleIds">Role ids to assign</param>
    Task AssignRolesToGroupByRoleIdAsync(ApplicationDbContext context, SecurityGroup group, IEnumerable<int> roleIds);

    /// <summary>
    /// Adds or removes roles for a group based on the roleIds given
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="group">Group</param>
    /// <param name="addedRoleIds">The roleIds to be added to the group, will be inserted in the DB if theydo not exist already</param>
    /// <param name="removedRoleIds">The roleIds to be removed from the group, will be removed in the DB if they exist</param>
    Task UpdateRolesForGroupByRoleIdAsync(ApplicationDbContext context, SecurityGroup group, List<int> addedRoleIds, List<int> removedRoleIds);

    /// <summary>
    /// Disables users.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userIds">Ids of the users to be disabled</param>
    /// <remarks>The returned List contains the disabled users after the operation or the reason for the operation to fail</remarks>
    Task<IList<SecurityUser>> DisableUsers(ApplicationDbContext context, List<int> userIds);

    /// <summary>
    /// Disables a user using its external id an the source as the filter criteria.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userExternalId">UserExternalId</param>
    /// <param name="idpSource">Source from where the user is fetched from</param>
    Task<SecurityUser> DisableUserByExternalId(ApplicationDbContext context, string userExternalId, string idpSource);

    /// <summary>
    /// Anonymizes users.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userIds">Ids of the users to be anonymized</param>
    /// <param name="anonString">Anonymization string</param>
    /// <returns>The returned List contains the anonymized users after the operation or the reason for the operation to fail</returns>
    Task<IList<SecurityUser>> AnonymizeUsers(ApplicationDbContext context, List<int> userIds, string anonString);

    /// <summary>
    /// Unlocks the users with specified user ids
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userIds">User ids that should be unlocked</param>
    /// <returns>The returned List contains the unlocked users after the operation or the reason for the operation to fail</returns>
    Task<IList<SecurityUser>> UnlockUsersAsync(ApplicationDbContext context, List<int> userIds);

    /// <summary>
    /// Get the roles associated to a user
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userId">User Id</param>
    /// <returns>The requested data</returns>
    List<SecurityRole> GetRolesByUserId(ApplicationDbContext context, int userId);

    /// <summary>
    /// Get the roles directly associated to the user entity
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userId">User Id</param>
    /// <returns>The requested data</returns>
    Task<List<SecurityRole>> GetDirectRolesByUserId(ApplicationDbContext context, int userId);

    /// <summary>
    /// Get the roles associated to a group
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="groupId">Group Id</param>
    /// <returns>The requested data</returns>
    Task<List<SecurityRole>> GetRolesByGroupId(ApplicationDbContext context, int groupId);

    /// <summary>
    /// Get the roles associated to list of groups
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="source">IDP source</param>
    /// <param name="externalGroupIds">Group unique identifiers</param>
    /// <returns>The requested data</returns>
    Task<List<SecurityRole>> GetRolesByExternalGroupIds(ApplicationDbContext context, IDPSource source, string[] externalGroupIds);

    /// <summary>
    /// Get a group by its external database id
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="externalId">External Id of the group in the IDP</param>
    /// <returns>The requested data</returns>
    Task<SecurityGroup> GetGroupByIDPId(ApplicationDbContext context, string externalId);

    /// <summary>
    /// Gets a group using it's internal database id
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="internalId">The internal database Id</param>
    /// <returns>The group</returns>
    Task<SecurityGroup> GetGroupByInternalId(ApplicationDbContext context, int internalId);

    /// <summary>
    /// Get a group by its external id, the IDP source from we got the group and LDAP connection configuration ID if the group comes from LDAP
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="externalId">External id of the group from the IDP</param>
    /// <param name="source">The IDP source we got the group from</param>
    /// <param name="LdapConnectionConfigurationId">LDAP connection configuration ID, only set if the group comes from LDAP</param>
    /// <returns>The requested data</returns>
    Task<SecurityGroup> GetGroupByExternalIdAsync(ApplicationDbContext context, string externalId, IDPSource? source = default, int? LdapConnectionConfigurationId = default);

    /// <summary>
    /// Gets a collection of groups using their external id, the IDP source from we got the group and LDAP connection configuration ID if the group comes from LDAP
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="externalIds">External ids of the groups from the IDP</param>
    /// <param name="source">The IDP source we got the group from</param>
    /// <returns>The requested data</returns>
    Task<List<SecurityGroup>> GetGroupsByExternalIdsAsync(ApplicationDbContext context, IEnumerable<string> externalIds, IDPSource? source = default);

    /// <summary>
    /// Gets a group by its name
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="name">The name of the group</param>
    /// <returns>The group</returns>
    Task<SecurityGroup> GetGroupByName(ApplicationDbContext context, string name);

    /// <summary>
    /// Gets the groups by their source
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="source">The source of the groups</param>
    /// <returns>The groups</returns>
    Task<IEnumerable<SecurityGroup>> GetGroupsBySource(ApplicationDbContext context, IDPSource source);

    /// <summary>
    /// Retrieves collection of groups by their id.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="groupIds">Collection of group ids</param>
    /// <returns>Collection of <see cref="SecurityGroup"/></returns>
    Task<IEnumerable<SecurityGroup>> GetGroupsByIdAsync(ApplicationDbContext context, IEnumerable<int> groupIds);

    /// <summary>
    /// Gets a collection of groups by their LDAP external ids and connection configuration ID
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="externalIds">External ids of the groups from the IDP</param>
    /// <param name="ldapConnectionConfigurationId">LDAP connection configuration ID</param>
    /// <returns>The requested data</returns>
    Task<List<SecurityGroup>> GetGroupsByLdapIdsAsync(ApplicationDbContext context, string[] externalIds, int ldapConnectionConfigurationId);

    /// <summary>
    /// Get a group by provided parameters
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleId">Role Id</param>
    /// <param name="query">Search query</param>
    /// <param name="sortProperty">Sort property</param>
    /// <param name="sortAsc">Order</param>
    /// <param name="skip">Skip</param>
    /// <param name="take">Take</param>
    /// <param name="ldapConnectionConfigurationId">LDAP connection configuration Id</param>
    /// <param name="source">The source of the IDP Group (Generic LDAP, Active Directory LDAP, Google, Azure)</param>
    /// <returns>The group</returns>
    Task<Utilities.Pagination.PaginatedItems<SecurityGroup>> GetGroupsAsync(ApplicationDbContext context, int? roleId, string query, string sortProperty, bool sortAsc, int skip, int take, int? ldapConnectionConfigurationId = null, string source = null);

    /// <summary>
    /// Delete a group
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="group">The group to delete</param>
    Task DeleteGroupAsync(ApplicationDbContext context, SecurityGroup group);

    /// <summary>
    /// Deletes groups by their IDs and source.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="groupIds">The IDs of the groups to be deleted.</param>
    /// <param name="sources">The sources of the groups to be deleted (LdapDefault, LdapAD, Google, AzureAD, None).</param>
    /// <returns>A list of the deleted groups.</returns>
    Task<List<SecurityGroup>> DeleteGroupsByIdAsync(ApplicationDbContext context, int[] groupIds, string[] sources);

    /// <summary>
    /// Assign the user to the provided list of groups. First modifies the db entity then assigns the actual SecurityGroup object to the user's Groups colection
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="user">The user to assign to the group</param>
    /// <param name="groups">The list of groups</param>
    Task AssignUserToGroups(ApplicationDbContext context, SecurityUser user, List<SecurityGroup> groups);

    /// <summary>
    /// Assign the user to the provided list of groups, based on groups' external ids. Used after LDAP sync to update the groups
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="user">The user to assign to the group</param>
    /// <param name="groupExternalIds">The list of groups' external ids</param>
    Task AssignUserToGroupsByGroupExternalIds(ApplicationDbContext context, SecurityUser user, List<string> groupExternalIds);

    /// <summary>
    /// Adds the user to groups based on groups' external ids and removes the user from groups that are not present in the given external id list.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="user">The user for which the groups are updated</param>
    /// <param name="groupExternalIds">The list of groups' external ids which should be linked to the user</param>
    /// <param name="ldapConnectionConfigurationId">The id of the LDAP connection configuration</param>
    Task ReassignUserToLdapExternalGroupsAsync(ApplicationDbContext context, SecurityUser user, IEnumerable<string> groupExternalIds, int ldapConnectionConfigurationId);

    /// <summary>
    /// Adds the group to users based on users' external ids and removes the group from users that are not present in the given external id list.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="group">The group for which the users' assignment are being updated</param>
    /// <param name="usersExternalIds">The list of users' external ids which should be linked to the group</param>
    /// <param name="ldapConnectionConfigurationId">The id of the LDAP connection configuration</param>
    Task ReassignUsersToLdapExternalGroupAsync(ApplicationDbContext context, SecurityGroup group, IEnumerable<string> usersExternalIds, int ldapConnectionConfigurationId);

    /// <summary>
    /// Gets the groups of a user by the user's Internal Id
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userId">User Internal Id</param>
    /// <returns>The collection of groups</returns>
    Task<IEnumerable<SecurityGroup>> GetGroupsByUserIdAsync(ApplicationDbContext context, int userId);

    /// <summary>
    /// Retrieves the device groups assigned to users per roles
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleIds">Ids of the roles</param>
    /// <returns>The dictionary contains the roleId and a list of devices group assign to it</returns>
    Dictionary<int, List<int>> GetDeviceGroupsUserPerRoles(ApplicationDbContext context, IReadOnlyList<int> roleIds);

    /// <summary>
    /// Retrieves all the device groups assigned to the user based on roleIds
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleIds">Roles to get the device groups from</param>
    /// <returns>List of device group ids</returns> 
    List<int> GetRootDeviceGroupsByRoleIds(ApplicationDbContext context, IReadOnlyList<int> roleIds);

    /// <summary>
    /// Retrieves roles that grant access to all devices based on their device group assignment
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleIds">Roles that will be analyzed</param>
    /// <returns>List of role ids</returns>
    IReadOnlyList<int> GetRoleIdsWithAccessToAllDeviceGroups(ApplicationDbContext context, IReadOnlyList<int> roleIds);

    /// <summary>
    /// Updates the device group assigned to the role
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleId">Id of the role</param>
    /// <param name="deviceGroupIds">List of device group ids to be assigned</param>
    /// <returns>List of top level device group ids</returns>
    Task<List<int>> UpdateRoleDeviceGroupsAsync(ApplicationDbContext context, int roleId, IReadOnlyList<int> deviceGroupIds);

    /// <summary>
    /// Computes a unique user name from the one provided by the caller.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userName">User name from an IDP</param>
    /// <returns>A unique user name - one different from the one provided by the caller.</returns>
    /// <remarks>
    /// This method removes any '@' symbol that was obtained from the IDP and then queries the database for existing users with the same user name.
    /// Once it gets the query results, if there are any, it will look for matching usernames by appending an index at the end of the userName
    /// in the range 2..last where last is the smallest index that did not have a database node with a matching user name. This process will either
    /// find existing users whose name match the following pattern: userName#index or none at all. The "index" is incremented until a username which doesn't exist is
    /// computed for which case the algorithm ends. If the results query is empty, then we know the user name is unique from the start,
    /// and therefore the function will just return the user name provided by the caller. If the user performing the action is anonymous the resulting name is returned as is. 
    /// </remarks>
    Task<string> ComputeUniqueUserNameAsync(ApplicationDbContext context, string userName);

    /// <summary>
    /// Used for updating the device type permission for a role
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleId">Id of the role to update</param>
    /// <param name="deviceTypeIds">List of the device type Ids to update </param>
    Task UpdateRoleDeviceTypesAsync(ApplicationDbContext context, int roleId, IReadOnlyList<int> deviceTypeIds);

    /// <summary>
    /// Changes the "LastModified" property of the provided role
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="role">The role to modify</param>
    /// <param name="lastModified">The last modification time</param>
    Task UpdateRoleLastModifiedAsync(ApplicationDbContext context, SecurityRole role, DateTimeOffset lastModified);

    /// <summary>
    /// Retrieves the device types that were assigned to roles assigned to a user.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleIds">Collection of role ids for which the device types should be fetched</param>
    /// <returns>The dictionary contains the roleId and a list of device type ids associated with that role</returns>
    Dictionary<int, List<int>> GetDeviceTypesPerUserRoles(ApplicationDbContext context, IReadOnlyList<int> roleIds);

    /// <summary>
    /// Retrieves the top level device type ids for the specified role ids
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleIds">Collection of role ids for which the device type ids should be fetched</param>
    /// <returns>The list of device type ids</returns>
    List<int> GetRootDeviceTypesByRoleIds(ApplicationDbContext context, IReadOnlyList<int> roleIds);

    /// <summary>
    /// Computes the permissions of a role.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="roleId">Id of the role for which to compute the permissions</param>
    /// <returns>A tuple that contains collection of all the permissions, collection of device group ids and collection of device type ids</returns>
    Task<(IReadOnlyList<RolePermission> Permissions, IReadOnlyList<int> DeviceGroupIds, IReadOnlyList<int> DeviceTypeIds)> GetPermissionsByRoleIdAsync(ApplicationDbContext context, int roleId);

    /// <summary>
    /// Sets the permissions for an API client. First deletes all the permissions for the API client and then add new ones. 
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="apiClientId">Id of the API client</param>
    /// <param name="permissionViews">Collection of permissions</param>
    Task SetPermissionsForApiClientAsync(ApplicationDbContext context, int apiClientId, List<PermissionView> permissionViews);

    /// <summary>
    /// Retrieves all the permissions based on client id.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="clientId">Application's id</param>
    /// <returns>Dictionary of <see cref="FunctionPermissions" /></returns> 
    Task<Dictionary<PermissionTypes, FunctionPermissions>> GetPermissionsByApiClientIdAsync(ApplicationDbContext context, string clientId);
    #endregion

    #region External SecurityGroup and SecurityUser Management

    /// <summary>
    /// Update or Insert a group. Used for adding/updating groups from an external IDP.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="group">Group neither to insert or update</param>
    /// <returns>Returns the inserted/updated group in a modified state</returns>
    Task<SecurityGroup> UpsertExternalGroupAsync(ApplicationDbContext context, SecurityGroup group);

    /// <summary>
    /// Update or Insert a user. Used for adding/updating users from an external IDP.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="user">User neither to insert or update</param>
    /// <returns>Returns the inserted/updated user in a modified state</returns>
    Task<SecurityUser> UpsertExternalUserAsync(ApplicationDbContext context, SecurityUser user);

    /// <summary>
    /// Get a list of groups from the database.
    /// If ConnectionId is not null, source should be LdapDefault or LdapAD or else a DratavoIntegrityViolationException is thrown.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="source">The external IDP source</param>
    /// <param name="connectionId">LDAP connection Id</param>
    /// <returns>A list of groups from the database</returns>
    Task<List<SecurityGroup>> GetExternalGroupAsync(ApplicationDbContext context, IDPSource? source, int? connectionId);

    /// <summary>
    /// Get a list of users from the database. If ConnectionId is not null, source should be LdapDefault or LdapAD or else a <see cref="DratavoIntegrityViolationException"/> is thrown
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="onlyActive">Get only users that are active</param>
    /// <param name="source">IDP source from whom the users are fetched to</param>
    /// <param name="connectionId">LDAP connection Id</param>
    /// <returns>A list of users from the database</returns>
    Task<List<SecurityUser>> GetExternalUsersAsync(ApplicationDbContext context, bool onlyActive, IDPSource? source, int? connectionId);

    /// <summary>
    /// Get roles by their external ids.
    /// </summary>
    /// <remarks>This used once at first logon to automatically assign adm roles to the user</remarks>
    /// <param name="context">DbContext</param>
    /// <param name="externalIds">The external ids of the roles</param>
    /// <returns>A collection of roles with the specified external Ids</returns>
    Task<List<SecurityRole>> GetRolesByExternalIdsAsync(ApplicationDbContext context, string[] externalIds);

    /// <summary>
    /// Check if properties are used in charts.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="propertyNames">A list of property names to check against chart model</param>
    /// <returns>If any properties are used</returns>
    Task<bool> CheckIfPropertiesUsedInChartsAsync(ApplicationDbContext context, List<string> propertyNames);

    /// <summary>
    /// Deletes all user preferences which contain any chart with specified property names.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="propertyNames">A list of property names to delete charts for</param>
    Task DeletePropertiesFromPreferencesAsync(ApplicationDbContext context, List<string> propertyNames);

    /// <summary>
    /// Updates the last effective role update date of given users to the current time.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userIds">A list of user identifiers</param>
    /// <returns>The number of updated rows</returns>
    Task<int> UpdateLastEffectiveRoleListChangeByUserId(ApplicationDbContext context, IReadOnlyList<int> userIds);

    /// <summary>
    /// Forces users to log out by updates their LastActiveUtc values.
    /// </summary>
    /// <param name="context">DbContext</param>
    /// <param name="userIds">The IDs of the users who need to be logged out.</param>
    Task ForceLogoutUsersAsync(ApplicationDbContext context, IEnumerable<int> userIds);
    #endregion
}
