using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    [ExcludeFromCodeCoverage(Justification = "This class contains just entity framework queries which need to run in a real database")]
    public partial class SecurityDatabaseService(ApplicationDbContext context, DbQueryExecutor queryExecutor) : ISecurityDatabaseService
    {
        /// <summary>
        /// Sets permissions for a role.
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="roleId">ID of the role to set permissions for</param>
        /// <param name="permissionViews">Enumerable PermissionView object</param>
        public void SetPermissionsForRole(ApplicationDbContext context, int roleId, List<PermissionView> permissionViews)
        {
            foreach (var permissionView in permissionViews)
            {
                // This looks up an existing row for each (role, permission type) pair so repeated
                // calls update AccessLevel instead of inserting duplicates. If the list holds the
                // same permission type twice, the last entry wins only when the first match is
                // already in the database; a new row added in this loop is not visible to the
                // later query, so two rows could be added.
                var role = context.RolePermissions.FirstOrDefault(x => x.RoleId == roleId && x.PermissionType == permissionView.PermissionType);

                if (role == null)
                {
                    role = new RolePermission
                    {
                        RoleId = roleId,
                        PermissionType = permissionView.PermissionType
                    };
                    context.RolePermissions.Add(role);
                }

                role.AccessLevel = permissionView.Access;
            }

            // All inserts and updates are saved together in one call, after the loop.
            context.SaveChanges();
        }

        /// <summary>
        /// Gets all permissions
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <returns> List of RolePermissions IGroupings</returns>
        public IEnumerable<IGrouping<int, RolePermission>> GetAllPermissionsGroupedByRoleId(ApplicationDbContext context)
        {
            // The grouping is built from a query on the context, so it is only evaluated when
            // enumerated and needs the context to still be alive then.
            return context.RolePermissions.GroupBy(x => x.RoleId);
        }

        /// <summary>
        /// Gets roles with permissions based on role names
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="roleNames"> Collection of role names</param>
        /// <returns> List of RolePermissions IGroupings</returns>
        public IEnumerable<IGrouping<PermissionTypes, RolePermission>> GetPermissionsByRoleNames(ApplicationDbContext context, IEnumerable<string> roleNames)
        {
            // This is evaluated lazily and filters through the Role navigation, so it needs the
            // context to still be alive when the result is enumerated.
            return context.RolePermissions
                .Where(x => roleNames.Contains(x.Role.Name))
                .GroupBy(x => x.PermissionType);
        }

        /// <summary>
        /// Gets permission based on the role Id and Permission Type
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="roleIds">role Ids to be used</param>
        /// <param name="permissionType">Permission Type of the role</param>
        /// <returns>List of Role Permissions</returns>
        /// <remarks>Use With or Without Transaction</remarks>
        public IEnumerable<RolePermission> GetPermissionsByRoleIdsAndPermissionType(ApplicationDbContext context, IEnumerable<int> roleIds, PermissionTypes permissionType)
        {
            return context.RolePermissions.Where(x => roleIds.Contains(x.RoleId) && x.PermissionType == permissionType).ToList();
        }

        /// <summary>
        /// Deletes permissions for a role.
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="roleId">ID of the role to delete</param>
        public async Task DeletePermissionsByRoleId(ApplicationDbContext context, int roleId)
        {
            // DeleteWhere is followed by SaveChangesAsync, so the removal is only committed by
            // that save.
            context.DeleteWhere<RolePermission>(c => c.RoleId.Equals(roleId));
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Adds permissions 
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="permissions">Permissions to be added</param>
        public void AddPermissions(ApplicationDbContext context, IEnumerable<RolePermission> permissions)
        {
            context.RolePermissions.AddRange(permissions);
            context.SaveChanges();
        }

        /// <summary>
        /// Gets the Security Role
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="roleId">Id of the role</param>
        /// <returns> Security Role</returns>
        public SecurityRole GetRoleById(ApplicationDbContext context, int roleId)
        {
            return context.SecurityRoles.Where(r => r.Id == roleId).FirstOrDefault();
        }

        /// <summary>
        /// Gets the Administrator Security Role
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <returns> Security Role</returns>
        public async Task<SecurityRole> GetAdministratorRole(ApplicationDbContext context)
        {
            // The administrator role is the one flagged with FixedPermissions. If more than one
            // role has this flag, whichever one the database returns first is used.
            var adminRole = await context.SecurityRoles
                                        .FirstOrDefaultAsync(x => x.FixedPermissions)
                                        .ConfigureAwait(false);

            if (adminRole == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundRole, "Admin role");
            }

            return adminRole;
        }

        /// <summary>
        /// Gets Security Roles
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="roleName">Role name to be queried</param>
        /// <returns> Security Roles</returns>
        public IEnumerable<SecurityRole> GetRoles(ApplicationDbContext context, string roleName)
        {
            IQueryable<SecurityRole> roles = context.SecurityRoles.AsQueryable();

            // A null name returns all roles, but an empty string is used as an exact match.
            if (roleName != null)
            {
                roles = roles.Where(r => r.Name == roleName);
            }

            roles = roles.OrderBy(o => o.Name);

            // The result stays deferred; the query runs when it is enumerated.
            return roles.AsEnumerable();
        }

        /// <summary>
        /// Gets Security Roles
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="externalIds">Array of groups external IDs to be queried</param>
        /// <returns> Security Roles</returns>
        public async Task<List<SecurityRole>> GetRolesByExternalIdsAsync(ApplicationDbContext context, string[] externalIds)
        {
            // Roles whose ExternalId is not in the array are left out. An empty array returns an
            // empty list.
            return await context.SecurityRoles
                                .Where(x => externalIds.AsEnumerable().Contains(x.ExternalId))
                                .OrderBy(o => o.Name)
                                .ToListAsync();
        }

        /// <summary>
        /// Deletes a Security Role
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="roleId">Id of the Security Role</param>
        /// <returns>Task</returns>
        public async Task DeleteRoleById(ApplicationDbContext context, int roleId)
        {
            // Group links to the role are removed first, then the role itself, and both are saved
            // in the single call below.
            context.DeleteWhere<SecurityRoleGroup>(c => c.SecurityRoleId == roleId);
            context.DeleteWhere<SecurityRole>(r => r.Id == roleId);

            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Counts Security users with a given role
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="roleId">Id of the role</param>
        /// <returns> count of users</returns>
        public int CountUsersWithRole(ApplicationDbContext context, int roleId)
        {
            var roleMappings = context.SecurityUserRoles
                .Where(r => r.SecurityRoleId == roleId)
                .Select(x => x.SecurityUserId);

            // Only enabled users are counted. Unlike CountUsers, this does not exclude anonymized
            // users.
            return context.SecurityUsers
                .Where(u => u.IsEnabled && roleMappings.Contains(u.Id))
                .Count();
        }

        /// <summary>
        /// Counts Security groups with a given role
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="roleId">Id of the role</param>
        /// <returns> count of groups</returns>
        public int CountGroupsWithRole(ApplicationDbContext context, int roleId)
        { 
            return context.SecurityRoleGroup
                .Where(x => x.SecurityRoleId == roleId)
                .Count();
        }

        /// <summary>
        /// Counts Security Users
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="identity">Query identity Server User</param>
        /// <returns>Security Users</returns>
        public int CountUsers(ApplicationDbContext context, bool? identity)
        {
            // With null, all enabled, non-anonymized users are counted. True counts identity
            // provider users; false counts local users with Source None.
            if (!identity.HasValue)
            {
                return context.SecurityUsers
                .Where(u => u.IsEnabled && !u.Anonymized)
                .Count();
            }
            
            if (identity.Value)
            {
                return context.SecurityUsers
                .Where(u => u.IsEnabled && !u.Anonymized && u.Source != IDPSource.Local.ToString())
                .Count();
            }

            return context.SecurityUsers
                .Where(u => u.IsEnabled && !u.Anonymized && u.Source == IDPSource.Local.ToString())
                .Count();
        }

        /// <summary>
        /// Counts Security Users per Role Identifiers
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <returns> dictory with security role and security user count per role</returns>
        public Dictionary<int, int> CountUserPerRole(ApplicationDbContext context)
        {
            var validUsers = context.SecurityUsers.Where(x => x.IsEnabled && !x.Anonymized);
            // Only enabled, non-anonymized users are counted. Roles with no such users have no key
            // in the dictionary at all, rather than a key with value 0.
            var rolesByUsers = context.SecurityUserRoles
                                      .Where(x => validUsers.Contains(x.SecurityUser))
                                      .GroupBy(x => x.SecurityRoleId)
                                      .Select(x => new
                                      {
                                          RoleId = x.Key,
                                          Count = x.Count()
                                      }).ToList();

            var dictionary = new Dictionary<int, int>();
            foreach (var roleCount in rolesByUsers)
            {
                dictionary[roleCount.RoleId] = roleCount.Count;
            }

            return dictionary;
        }


        /// <summary>
        /// Gets Security Users
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="enabled">Filter users by enable or disabled</param>
        /// <param name="identity">Filter active directory users if not null</param>
        /// <param name="roleId">Filter users by role identifier</param>
        /// <param name="query">Role or User name to be queried</param>
        /// <returns>Security Users</returns>
        public List<SecurityUser> GetUsers(ApplicationDbContext context, bool? enabled, bool? identity, int? roleId, string query, int? ldapConnectionConfigurationId = null, string source = null)
        {
            // Anonymized users are always excluded. A null enabled value returns both enabled and
            // disabled users.
            var users = enabled == null ? context.SecurityUsers.Where(u => !u.Anonymized) : context.SecurityUsers.Where(u => !u.Anonymized && u.IsEnabled == enabled);

            if (identity != null)
            {
                // Users whose Source is the string form of IDPSource.None are local accounts; any
                // other Source value counts as an identity provider user.
                users = identity.Value ? users.Where(u => u.Source != IDPSource.Local.ToString()) : users.Where(u => u.Source == IDPSource.Local.ToString());
            }

            // An empty source string is treated the same as null and applies no filter.
            if (!string.IsNullOrEmpty(source))
            {
                users = users.Where(x => x.Source == source);
            }

            if (ldapConnectionConfigurationId != null)
            {
                users = users.Where(x => x.LdapConnectionConfigurationId == ldapConnectionConfigurationId.Value);
            }

            // Users are loaded into memory here so that the role filter and the text search below
            // run in C#, where ContainsIgnoreCase and the null-conditional name checks can be used
            // freely; every filter above this line is still translated to SQL.
            var allUsers = users.ToList();
            // All role mappings and all roles are loaded regardless of the filters, so the cost
            // grows with the total size of these tables, not with the number of matching users.
            var allMappings = context.SecurityUserRoles.ToList();
            var allRoles = context.SecurityRoles.ToList();

            if (roleId != null)
            {
                var userIdsWithRole = allMappings.Where(m => m.SecurityRoleId == roleId).Select(m => m.SecurityUserId);
                // Users without a mapping to the requested role are dropped. If roleId names a
                // role nobody holds, the list becomes empty.
                allUsers.RemoveAll(u => !userIdsWithRole.Contains(u.Id));
            }

            if (!string.IsNullOrEmpty(query))
            {
                if (roleId == null)
                {
                    var rolesMatchingRoleQuery = allRoles.Where(r => r.Name.ContainsIgnoreCase(query)).ToList();
                    // This relies on the mappings' SecurityRole and SecurityUser navigations being
                    // filled in from the entities already tracked by the context; the Contains
                    // check compares by reference, so a user only matches if it is the same
                    // instance as the one in allUsers.
                    var usersMatchingRoleQuery = allMappings.Where(m => rolesMatchingRoleQuery.Contains(m.SecurityRole)).Select(m => m.SecurityUser).ToList();

                    // A user is kept if the text appears in the full name, email or user name, or
                    // if any of the user's roles has a matching name. For example, with query
                    // "adm", a user named "Bob" who has the role "Administrators" is kept.
                    allUsers.RemoveAll(u => u.FullName?.ContainsIgnoreCase(query) != true && u.Email?.ContainsIgnoreCase(query) != true && u.UserName?.ContainsIgnoreCase(query) != true && !usersMatchingRoleQuery.Contains(u));
                }
                else
                {
                    // When a role filter is given, role names are not searched, because every
                    // remaining user already has that role.
                    allUsers.RemoveAll(u => u.FullName?.ContainsIgnoreCase(query) != true && u.Email?.ContainsIgnoreCase(query) != true && u.UserName?.ContainsIgnoreCase(query) != true);
                }
            }

            return allUsers;
        }

        /// <summary>
        /// Gets Security User
        /// </summary>
        /// <param name="context">context to be used</param>
        /// <param name="userId">Id of the user</param>
        /// <returns>Security User</returns>
        public SecurityUser GetUserById(ApplicationDbContext context, int userId)
        {
            return context.SecurityUsers.FirstOrDefault(u => u.Id == userId);
        }
    }
}
