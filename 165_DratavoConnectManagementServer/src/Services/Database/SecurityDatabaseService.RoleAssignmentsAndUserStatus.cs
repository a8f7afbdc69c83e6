/*
 * Manages role assignments for users and groups, and changes the account status of users:
 * disabling, anonymizing, unlocking and forcing logout. Every method works on the
 * ApplicationDbContext passed in by the caller. The role methods delete link rows, add new ones
 * after checking that each role id exists, save, and then call an update method for the last
 * effective role list change. The status methods first load the users, check that every requested
 * id was found, change the flags and then save; the forced logout instead runs a bulk update
 * directly in the database.
 */
using Microsoft.EntityFrameworkCore;

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    /// <summary>
    /// This class handles security database operations
    /// Purpose: This class is for CRUD operations on users, groups and roles as well as logic required to get necessary information from the Database
    /// </summary>
    public partial class SecurityDatabaseService : ISecurityDatabaseService
    {
        /// <summary>
        /// Replaces all of a user's direct role links with exactly the given ids. An empty list
        /// removes every direct role. An unknown id throws before SaveChangesAsync, so this method
        /// persists neither the removals nor the additions.
        /// </summary>
        public async Task AssignRolesToUserByRoleIdAsync(ApplicationDbContext context, SecurityUser user, IEnumerable<int> roleIds)
        {
            //remove existing relations
            var existingUserRoles = await context.SecurityUserRoles
                .Where(x => x.SecurityUser.Id == user.Id)
                .ToListAsync();

            context.SecurityUserRoles.RemoveRange(existingUserRoles);

            //load all roles to determine which exists and need to be added
            var securityRoles = await context.SecurityRoles.Where(r => roleIds.Contains(r.Id)).ToListAsync().ConfigureAwait(false);

            // Iterating the requested ids rather than the loaded roles is what lets a missing id
            // be detected: the loaded list simply lacks it.
            foreach (var roleId in roleIds)
            {
                var role = securityRoles.FirstOrDefault(x => x.Id == roleId);

                if (role is not null)
                {
                    context.SecurityUserRoles.Add(new SecurityUserRole() { SecurityUserId = user.Id, SecurityRoleId = role.Id });
                }
                else
                {
                    throw new InvalidArgumentException(ErrorCode.InvalidArgument, "role", $"Role {roleId} is invalid");
                }
            }

            await context.SaveChangesAsync().ConfigureAwait(false);

            // Runs only after the new links are saved.
            await UpdateLastEffectiveRoleListChangeByUserId(context, user.Id);
        }

        /// <summary>
        /// Applies a delta instead of a full replacement. Links for both added and removed ids are
        /// deleted first, then the added ids are inserted again. For example, with existing roles
        /// {1,2,3}, added {3,4} and removed {2}, the union is {2,3,4}. Rows 2 and 3 are deleted and
        /// 3 and 4 are added, which leaves {1,3,4}. An id that appears in both lists ends up
        /// assigned.
        /// </summary>
        public async Task UpdateRolesForUserByRoleIdAsync(ApplicationDbContext context, SecurityUser user, List<int> addedRoleIds,
            List<int> removedRoleIds)
        {
            //Only get relations of roles that will be removed or re-added
            var rolesToRemove = removedRoleIds.Union(addedRoleIds);
            var existingUserRoles = await context.SecurityUserRoles
                .Where(x => x.SecurityUser.Id == user.Id && rolesToRemove.Contains(x.SecurityRoleId))
                .ToListAsync();

            // Deleting links for added ids too means re-adding a role the user already has does
            // not produce a second link row.
            context.SecurityUserRoles.RemoveRange(existingUserRoles);

            //Only get roles that will be added
            var securityRoles = await context.SecurityRoles.Where(r => addedRoleIds.Contains(r.Id)).ToListAsync().ConfigureAwait(false);
            foreach (var roleId in addedRoleIds)
            {
                var role = securityRoles.FirstOrDefault(x => x.Id == roleId);

                if (role is not null)
                {
                    context.SecurityUserRoles.Add(new SecurityUserRole() { SecurityUserId = user.Id, SecurityRoleId = role.Id });
                }
                else
                {
                    throw new InvalidArgumentException(ErrorCode.InvalidArgument, "role", $"Role {roleId} is invalid");
                }
            }

            await context.SaveChangesAsync().ConfigureAwait(false);
            await UpdateLastEffectiveRoleListChangeByUserId(context, user.Id);
        }

        /// <summary>
        /// Group counterpart of the full replacement for users. An empty list clears all of the
        /// group's role links, and an unknown id throws before any save.
        /// </summary>
        public async Task AssignRolesToGroupByRoleIdAsync(ApplicationDbContext context, SecurityGroup group, IEnumerable<int> roleIds)
        {
            //remove existing relations
            var existingSecurityGroupRoles = await context.SecurityRoleGroup
                .Where(x => x.SecurityGroupId == group.Id)
                .ToListAsync();

            context.SecurityRoleGroup.RemoveRange(existingSecurityGroupRoles);

            //load all roles to determine which exists and need to be added
            var securityRoles = context.SecurityRoles.Where(r => roleIds.Contains(r.Id)).ToList();

            foreach (var roleId in roleIds)
            {
                var role = securityRoles.FirstOrDefault(x => x.Id == roleId);

                if (role is not null)
                {
                    context.SecurityRoleGroup.Add(new SecurityRoleGroup() { SecurityGroupId = group.Id, SecurityRoleId = role.Id });
                }
                else
                {
                    throw new InvalidArgumentException(ErrorCode.InvalidArgument, "role", $"Role {roleId} is invalid");
                }
            }

            await context.SaveChangesAsync().ConfigureAwait(false);
            // The update call is keyed by group, so it is meant to cover the users affected by the
            // group's changed roles rather than a single user.
            await UpdateLastEffectiveRoleListChangeForAffectedUsersByGroupId(context, group.Id);
        }

        /// <summary>
        /// Group counterpart of the delta update: links for the union of added and removed ids are
        /// deleted, and only the added ids are inserted again.
        /// </summary>
        public async Task UpdateRolesForGroupByRoleIdAsync(ApplicationDbContext context, SecurityGroup group, List<int> addedRoleIds,
            List<int> removedRoleIds)
        {
            var rolesToRemove = removedRoleIds.Union(addedRoleIds);
            var existingSecurityGroupRoles = await context.SecurityRoleGroup
                .Where(x => x.SecurityGroupId == group.Id && rolesToRemove.Contains(x.SecurityRoleId))
                .ToListAsync();

            context.SecurityRoleGroup.RemoveRange(existingSecurityGroupRoles);

            //Only get roles that will be added
            var securityRoles = await context.SecurityRoles.Where(r => addedRoleIds.Contains(r.Id)).ToListAsync().ConfigureAwait(false);
            foreach (var roleId in addedRoleIds)
            {
                var role = securityRoles.FirstOrDefault(x => x.Id == roleId);

                if (role is not null)
                {
                    context.SecurityRoleGroup.Add(new SecurityRoleGroup() { SecurityGroupId = group.Id, SecurityRoleId = role.Id });
                }
                else
                {
                    throw new InvalidArgumentException(ErrorCode.InvalidArgument, "role", $"Role {roleId} is invalid");
                }
            }

            await context.SaveChangesAsync().ConfigureAwait(false);
            await UpdateLastEffectiveRoleListChangeForAffectedUsersByGroupId(context, group.Id);
        }

        /// <summary>
        /// Disables every listed user. If any id is not found, EntityNotFoundException is thrown
        /// before saving, so no user in the batch is persisted as disabled.
        /// </summary>
        public async Task<IList<SecurityUser>> DisableUsers(ApplicationDbContext context, List<int> userIds)
        {
            var dbUsers = context.SecurityUsers.Where(u => userIds.Contains(u.Id)).ToList();

            foreach (var userId in userIds)
            {
                var securityUser = dbUsers.Find(u => u.Id == userId);

                if (securityUser is null)
                {
                    throw new EntityNotFoundException(ErrorCode.EntityNotFound, userId, $"Invalid user id '{userId}'.");
                }

                securityUser.IsEnabled = false;
            }

            await context.SaveChangesAsync().ConfigureAwait(false);
            // Returns the tracked entities that were loaded, now with IsEnabled set to false.
            return dbUsers;
        }

        /// <summary>
        /// Matches only a user that is still enabled, so an unknown or already disabled user yields
        /// null and nothing is saved.
        /// </summary>
        public async Task<SecurityUser?> DisableUserByExternalId(ApplicationDbContext context, string userExternalId, string idpSource)
        {
            var dbUsers = await context.SecurityUsers.FirstOrDefaultAsync(u => u.IsEnabled && u.Source == idpSource &&
                                userExternalId == u.ExternalId)
                                .ConfigureAwait(false);
            if (dbUsers is not null)
            {
                dbUsers.IsEnabled = false;
                await context.SaveChangesAsync().ConfigureAwait(false);
            }

            return dbUsers;

        }

        /// <summary>
        /// Overwrites the identifying fields of each user with anonString and disables the account.
        /// As with the other batch methods, a missing id aborts the call before saving.
        /// </summary>
        public async Task<IList<SecurityUser>> AnonymizeUsers(ApplicationDbContext context, List<int> userIds, string anonString)
        {
            var dbUsers = context.SecurityUsers.Where(u => userIds.Contains(u.Id)).ToList();

            foreach (var userId in userIds)
            {
                var securityUser = dbUsers.Find(u => u.Id == userId);

                if (securityUser is null)
                {
                    throw new EntityNotFoundException(ErrorCode.EntityNotFound, userId, $"Invalid user id '{userId}'.");
                }

                // The id suffix keeps user names distinct. For example, anonString "anon" and id
                // 42 give "anon_42", while email, full name and external id all receive the bare
                // anonString.
                securityUser.UserName = $"{anonString}_{securityUser.Id}";
                securityUser.Email = anonString;
                securityUser.FullName = anonString;
                securityUser.Anonymized = true;
                securityUser.IsEnabled = false;
                securityUser.ExternalId = anonString;
            }

            await context.SaveChangesAsync().ConfigureAwait(false);
            return dbUsers;
        }

        /// <summary>
        /// Clears the lockout state of each user: the lockout flag, the failed attempt counter and
        /// the lockout expiry are all reset, so a later failed login counts from zero.
        /// </summary>
        public async Task<IList<SecurityUser>> UnlockUsersAsync(ApplicationDbContext context, List<int> userIds)
        {
            var dbUsers = await context.SecurityUsers.Where(u => userIds.Contains(u.Id)).ToListAsync().ConfigureAwait(false);

            foreach (var userId in userIds)
            {
                var securityUser = dbUsers.Find(u => u.Id == userId);

                if (securityUser is null)
                {
                    throw new EntityNotFoundException(ErrorCode.EntityNotFound, userId, $"Invalid user id '{userId}'.");
                }

                securityUser.IsLockedOut = false;
                securityUser.FailedLoginAttempts = 0;
                securityUser.LockedOutUntil = null;
            }

            await context.SaveChangesAsync().ConfigureAwait(false);
            return dbUsers;
        }

        /// <summary>
        /// Sets IsLoggedIn to false in a single bulk statement.
        /// </summary>
        public async Task ForceLogoutUsersAsync(ApplicationDbContext context, IEnumerable<int> userIds)
        {
            var dbUsers = context.SecurityUsers.Where(u => userIds.Contains(u.Id));
            // ExecuteUpdateAsync writes straight to the database without SaveChangesAsync and does
            // not update entities already tracked by this context. Ids with no matching row are
            // ignored rather than rejected.
            await dbUsers.ExecuteUpdateAsync(s => s.SetProperty(x => x.IsLoggedIn, false));
        }

        /// <summary>
        /// Returns the user's effective roles as read from the view, which can include roles that
        /// are not direct links.
        /// </summary>
        public List<SecurityRole> GetRolesByUserId(ApplicationDbContext context, int userId)
        {
            // Because the query filters SecurityRoles with Any, each role comes back once even
            // when the view holds several rows for the same role and user.
            return context.SecurityRoles.Where(securityRole => context.ViewSecurityUserEffectiveSecurityRoles.Any(userRole =>
                userRole.SecurityRoleId == securityRole.Id && userRole.SecurityUserId == userId)).ToList();
        }
    }
}
