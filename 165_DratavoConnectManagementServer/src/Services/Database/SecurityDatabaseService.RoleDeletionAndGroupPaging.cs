/*
 * Deletes a security role after marking its users' effective role lists as changed, and pages
 * security groups ordered by how many roles each group has. Both methods work on a context the
 * caller passes in. Group listing adds optional filters to one query, counts the matches, then
 * sorts and pages them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using System.Collections.Concurrent;
using System.Data;
using System.Linq.Expressions;



namespace Dratavo.Connect.ManagementServer.Services.Database;

public partial class SecurityDatabaseService : ISecurityDatabaseService
{
        public async Task DeleteRoleAsync(ApplicationDbContext context, int roleId)
        {
            // Looks the role up by primary key, so an unknown roleId does nothing.
            var role = await context.SecurityRoles.FindAsync(roleId);
            if (role != null)
            {
                // Mark the effective role list as changed for all users who have this role
                await context.SecurityUsers
                    .Where(user => context.SecurityUserRoles.Any(ug => ug.SecurityUserId == user.Id && ug.SecurityRoleId == roleId))
                    .ExecuteUpdateAsync(m => m.SetProperty(e => e.LastEffectiveRoleListChange, DateTimeOffset.UtcNow));

                // The timestamp update above has already been written to the database; the role
                // removal is only sent when SaveChangesAsync runs.
                context.SecurityRoles.Remove(role);
                await context.SaveChangesAsync();
            }
        }
    public async Task<PaginatedItems<SecurityGroup>> GetGroupsAsync(ApplicationDbContext context, int? ldapConnectionConfigurationId, string source, int? roleId, bool sortAsc, int skip, int take)
    {
        // Pairs each group with the number of role-group rows that point to it, so a group with no
        // roles gets a count of zero.
        var groups = context.SecurityGroups.GroupJoin(context.SecurityRoleGroup, group => group.Id, roleGroup => roleGroup.SecurityGroupId, (group, roleCount) => new { group, roleCount = roleCount.Count() }).Select(x => new { x.group, x.roleCount });

        if (ldapConnectionConfigurationId != null)
            groups = groups.Where(x => x.group.LdapConnectionConfigurationId == ldapConnectionConfigurationId.Value);

        if (!string.IsNullOrEmpty(source))
            groups = groups.Where(x => x.group.Source == source);

        if (roleId.HasValue)
        {
            // Filter by groups that have the specified role assigned
            List<int> filteredGroupIds = await context.SecurityRoleGroup
            .Where(rg => rg.SecurityRoleId == roleId.Value)
            .Select(rg => rg.SecurityGroupId)
            .ToListAsync()
            .ConfigureAwait(false);

            // The IDs loaded above are sent back as a fixed list, so the database filters on them.
            groups = groups.Where(x => filteredGroupIds.Contains(x.group.Id));
        }

        // Counted after filtering but before paging, so it covers every match: 25 matches with
        // skip 20 and take 10 give 5 items and a TotalCount of 25.
        int count = groups.Count();

        groups = sortAsc ? groups.OrderBy(x => x.roleCount) : groups.OrderByDescending(x => x.roleCount);

        return new PaginatedItems<SecurityGroup>
        {
            Items = [.. groups.Skip(skip).Take(take).Select(x => x.group)],
            TotalCount = count
        };
    }
}
