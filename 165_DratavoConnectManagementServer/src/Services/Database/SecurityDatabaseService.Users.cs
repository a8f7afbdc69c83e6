/*
 * Reads and writes security users, their role and group links, and new roles, users and groups,
 * always through the ApplicationDbContext the caller passes in. The read methods return users,
 * user ids, or maps from an id to role or group names. The write methods call SaveChangesAsync
 * themselves, so any changes already pending in the passed context are saved along with theirs.
 * The logout lookup deletes the session index row it matches. Role assignment saves first and then
 * calls UpdateLastEffectiveRoleListChangeByUserId for the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures.Authentication;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Views;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.ProtocolDefinitions.Models;
using Dratavo.Connect.SemanticEngine.Models;
using Dratavo.Connect.SemanticEngine.Parser;
using Dratavo.Connect.TransactionEngine;
using Dratavo.Connect.TransactionEngine.Communication;
using File = System.IO.File;
using Array = System.Array;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    public partial class SecurityDatabaseService: ISecurityDatabaseService
    {
        /// <summary>
        /// Finds the user for an IdP logout by session index and uses up that index row. The issuer
        /// filter applies only when issuer is non-empty, so an empty issuer matches rows from any
        /// issuer.
        /// </summary>
        public async Task<int?> GetUserIdByIdpSessionIndexOnLogoutAsync(ApplicationDbContext context, string idpSessionIndex, string issuer)
        {
            SecurityUserIdpSessionIndex? sessionIndexObject = await context.SecurityUserIdpSessionIndexes
                .ConditionalWhere(!string.IsNullOrEmpty(issuer), x => x.Issuer == issuer)
                .FirstOrDefaultAsync(x => x.IdpSessionIndex == idpSessionIndex);

            if (sessionIndexObject == null)
            {
                return null;
            }

            // If the linked user row is gone, the method returns null and leaves the session index
            // row in place.
            SecurityUser? user = await context.SecurityUsers.FirstOrDefaultAsync(x => x.Id == sessionIndexObject.SecurityUserId);
            int? userId = user?.Id;

            if (userId == null)
            {
                return null;
            }

            // The index row is removed only after the user is confirmed to exist, so one logout
            // request resolves a given index at most once.
            context.SecurityUserIdpSessionIndexes.Remove(sessionIndexObject);
            await context.SaveChangesAsync();

            return user!.Id;
        }

        /// <summary>
        /// Contains becomes a set filter on the id, so an empty id list gives an empty result.
        /// </summary>
        public async Task<IEnumerable<SecurityUser>> GetUsersByIdAsync(ApplicationDbContext context, IEnumerable<int> userIds)
        {
            return await context.SecurityUsers.Where(x => userIds.Contains(x.Id)).ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Reads from the effective-role view rather than the direct SecurityUserRoles table. Ids
        /// are not deduplicated here.
        /// </summary>
        public async Task<IReadOnlyList<int>> GetUserIdsByRoleId(ApplicationDbContext context, int roleId)
        {
            return await context.ViewSecurityUserEffectiveSecurityRoles
                .Where(x => x.SecurityRoleId == roleId)
                .Select(x => x.SecurityUserId)
                .ToListAsync();
        }

        /// <summary>
        /// Returns local users with no direct role whose groups all carry no role. A user with no
        /// groups passes because All over an empty set is true. A user whose only group has no
        /// roles also passes.
        /// </summary>
        public async Task<IReadOnlyList<int>> GetUserIdsWithoutRoles(ApplicationDbContext context) => await context
            .SecurityUsers
            .Where(x => x.Source == IDPSource.Local.ToString())
            .Where(x => !context.SecurityUserRoles.Any(r => r.SecurityUserId == x.Id) &&
                        context.SecurityUserGroups.Where(gx => gx.SecurityUserId == x.Id).All(gx => !context.SecurityRoleGroup.Any(rg => rg.SecurityGroupId == gx.SecurityGroupId)))
            .Select(x => x.Id)
            .ToListAsync();

        /// <summary>
        /// Null or empty input returns an empty array without querying.
        /// </summary>
        public async Task<IReadOnlyList<int>> GetUserIdsByGroupIds(ApplicationDbContext context, IReadOnlyList<int> groupIds)
        {
            if (groupIds == null || groupIds.Count < 1)
            {
                return Array.Empty<int>();
            }

            // With a single group id, an equality filter is used and Distinct is skipped.
            if (groupIds.Count == 1)
            {
                return await context.SecurityUserGroups
                    .Where(x => x.SecurityGroupId == groupIds[0])
                    .Select(x => x.SecurityUserId)
                    .ToArrayAsync();
            }

            // Distinct removes repeats. For example, user 7 in groups 1 and 2 with ids [1,2]
            // appears once, not twice.
            return await context.SecurityUserGroups
                .Where(x => groupIds.Contains(x.SecurityGroupId))
                .Select(x => x.SecurityUserId)
                .Distinct()
                .ToArrayAsync();
        }

        /// <summary>
        /// The source and isEnabled filters apply only when their argument is non-null. Source is
        /// compared by the enum's name string, as stored in the Source column.
        /// </summary>
        public async Task<SecurityUser?> GetUserByExternalIdAsync(ApplicationDbContext context, string externalId, IDPSource? source, bool? isEnabled = null)
        {
            return await context.SecurityUsers
                .ConditionalWhere(source != null, u => u.Source == source.ToString())
                .ConditionalWhere(isEnabled != null, u => u.IsEnabled == isEnabled.Value)
                .FirstOrDefaultAsync(u => u.ExternalId == externalId)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Only enabled users match, and the external id must belong to the given LDAP connection
        /// configuration.
        /// </summary>
        public async Task<SecurityUser?> GetSecurityUserByLdapIdAsync(ApplicationDbContext context, string externalId, int connectionConfigurationId)
        {
            return await context.SecurityUsers.FirstOrDefaultAsync(u => u.IsEnabled == true &&
                                                                    u.ExternalId == externalId &&
                                                                    u.LdapConnectionConfigurationId == connectionConfigurationId).ConfigureAwait(false);
        }

        /// <summary>
        /// Synchronous lookup limited to local users, the same scope CreateUser uses for its
        /// username uniqueness check.
        /// </summary>
        public SecurityUser? GetUserByUserName(ApplicationDbContext context, string userName)
        {
            return context.SecurityUsers.FirstOrDefault(u => u.UserName == userName && u.Source == IDPSource.Local.ToString());
        }

        /// <summary>
        /// Builds a map from user id to the names of the user's direct roles, taken from
        /// SecurityUserRoles. Users with no role rows are absent from the map, not mapped to empty
        /// lists. The role name comes through the navigation property in the same query.
        /// </summary>
        public Dictionary<int, List<string>> GetUserIdRoleNameMappings(ApplicationDbContext context, IEnumerable<int> userIds, bool onlyDirectRole)
        {
            var mapping = new Dictionary<int, List<string>>();
            IQueryable<SecurityUserRole> queryable = context.SecurityUserRoles
                .Where(m => userIds.Contains(m.SecurityUserId));

            List<ValueTuple<int, string>> keyValuePairs = queryable.Select(m => new ValueTuple<int, string>(m.SecurityUserId, m.SecurityRole.Name)).ToList();
            foreach (var keyValue in keyValuePairs)
            {
                int userId = keyValue.Item1;
                // The list is created the first time an id is seen. For example, rows (5,"A"),
                // (5,"B"), (6,"A") give {5:[A,B], 6:[A]}.
                if (!mapping.ContainsKey(userId))
                {
                    mapping[userId] = new List<string>();
                }

                mapping[userId].Add(keyValue.Item2);
            }

            return mapping;
        }

        /// <summary>
        /// Same grouping as the role map, but collects the names of the groups each user belongs
        /// to.
        /// </summary>
        public Dictionary<int, List<string>> GetUserIdGroupNameMappings(ApplicationDbContext context, IEnumerable<int> userIds)
        {
            var mapping = new Dictionary<int, List<string>>();
            IQueryable<SecurityUserGroup> queryable = context.SecurityUserGroups
                .Where(m => userIds.Contains(m.SecurityUserId));

            List<ValueTuple<int, string>> keyValuePairs = queryable.Select(m => new ValueTuple<int, string>(m.SecurityUserId, m.SecurityGroup.Name)).ToList();
            foreach (var keyValue in keyValuePairs)
            {
                int userId = keyValue.Item1;
                if (!mapping.ContainsKey(userId))
                {
                    mapping[userId] = new List<string>();
                }

                mapping[userId].Add(keyValue.Item2);
            }

            return mapping;
        }

        /// <summary>
        /// Keyed by group id, collecting the names of the roles linked to each group. Groups
        /// without roles are absent.
        /// </summary>
        public Dictionary<int, List<string>> GetGroupIdRoleNameMappings(ApplicationDbContext context, IEnumerable<int> groupIds)
        {
            var mapping = new Dictionary<int, List<string>>();
            IQueryable<SecurityRoleGroup> queryable = context.SecurityRoleGroup
                .Where(m => groupIds.Contains(m.SecurityGroupId));

            List<ValueTuple<int, string>> keyValuePairs = queryable.Select(m => new ValueTuple<int, string>(m.SecurityGroupId, m.SecurityRole.Name)).ToList();
            foreach (var keyValue in keyValuePairs)
            {
                int groupId = keyValue.Item1;
                if (!mapping.ContainsKey(groupId))
                {
                    mapping[groupId] = new List<string>();
                }

                mapping[groupId].Add(keyValue.Item2);
            }

            return mapping;
        }

        /// <summary>
        /// Saves at once, so the returned role is the tracked entity after the insert.
        /// </summary>
        public async Task<SecurityRole> CreateRole(ApplicationDbContext context, SecurityRole role)
        {
            context.SecurityRoles.Add(role);
            await context.SaveChangesAsync();
            return role;
        }

        /// <summary>
        /// Usernames must be unique only among local users; users from other sources are not
        /// checked. The check and the insert are separate database calls.
        /// </summary>
        public async Task<SecurityUser> CreateUser(ApplicationDbContext context, SecurityUser user)
        {
            if (context.SecurityUsers.Any(u => u.UserName == user.UserName && u.Source == IDPSource.Local.ToString()))
            {
                // Throws before anything is added to the context.
                throw new InvalidArgumentException(ErrorCode.UserUserNameAlreadyTaken, "UserName");
            }

            context.SecurityUsers.Add(user);
            await context.SaveChangesAsync();
            return user;
        }

        public async Task<SecurityGroup> CreateGroup(ApplicationDbContext context, SecurityGroup group)
        {
            // Created is stamped only when no group with the same name and source exists.
            // Otherwise Created keeps whatever value the caller set. The group is added in either
            // case.
            if (!context.SecurityGroups.Any(g => g.Name == group.Name && g.Source == group.Source))
            {
                group.Created = DateTimeOffset.Now;
            }

            // LastModified is stamped on every call.
            group.LastModified = DateTimeOffset.Now;
            context.SecurityGroups.Add(group);
            await context.SaveChangesAsync();
            return group;
        }

        /// <summary>
        /// Replaces all of the user's direct roles with the named ones. The removals and additions
        /// are committed together by the single save below.
        /// </summary>
        public async Task AssignRolesToUserAsync(ApplicationDbContext context, SecurityUser user, List<string> roleNames)
        {
            List<SecurityUserRole> roles = await context.SecurityUserRoles.Where(x => x.SecurityUser.Id == user.Id).ToListAsync();
            context.SecurityUserRoles.RemoveRange(roles);

            // One query loads every named role instead of one query per name.
            var securityRoleList = await context.SecurityRoles.Where(r => roleNames.Contains(r.Name)).ToListAsync();

            foreach (string roleName in roleNames)
            {
                SecurityRole? role = securityRoleList.FirstOrDefault(x => x.Name == roleName);

                if (role != null)
                {
                    context.SecurityUserRoles.Add(new SecurityUserRole
                    {
                        SecurityUserId = user.Id,
                        SecurityRoleId = role.Id
                    });
                }
                else
                {
                    // Throws on the first unknown name, before any save. The removals and
                    // additions made so far stay pending in the caller's context.
                    throw new InvalidArgumentException(ErrorCode.ParameterNotValid, "role", $"Role {roleName} doesn't exist.");
                }
            }

            // Saves before the role-change update runs, so that update sees the new role rows.
            await context.SaveChangesAsync();
            await UpdateLastEffectiveRoleListChangeByUserId(context, user.Id);
        }
    }
}
