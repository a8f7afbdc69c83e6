/*
 * Reads and changes security groups and their links to roles and users through an EF Core context
 * the caller supplies, so the caller controls its lifetime and any surrounding transaction.
 * Identity-provider sources are stored as the enum's string name, so lookups compare against
 * `IDPSource.ToString()` (for example, `IDPSource.Ldap` matches "Ldap"). Group listing pages
 * through `PaginateAsync`, except when sorting on role count, which builds its own ordered query.
 * Deletions and membership changes call the `UpdateLastEffectiveRoleListChange` helpers: deletions
 * call them before removing the groups, and assignments call them after saving the new links.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Utilities.Extensions;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public partial class SecurityDatabaseService : ISecurityDatabaseService
{
    /// <summary>
    /// Returns only roles linked to the user directly through `SecurityUserRoles`; roles that reach
    /// the user through group membership are not included.
    /// </summary>
    public async Task<List<SecurityRole>> GetDirectRolesByUserId(ApplicationDbContext context, int userId)
    {
        return await context.SecurityUserRoles
            .Where(sur => sur.SecurityUserId == userId)
            .Select(g => g.SecurityRole)
            .ToListAsync();
    }

    public async Task<List<SecurityRole>> GetRolesByGroupId(ApplicationDbContext context, int groupId)
    {
        return await context.SecurityRoleGroup
            .Where(srg => srg.SecurityGroupId == groupId)
            .Select(g => g.SecurityRole)
            .ToListAsync();
    }

    /// <summary>
    /// The source is converted to a string once, before the query, and compared with the stored
    /// column. A role linked to several of the matching groups appears once per link, so the list
    /// can contain duplicates.
    /// </summary>
    public async Task<List<SecurityRole>> GetRolesByExternalGroupIds(ApplicationDbContext context, IDPSource source, string[] externalGroupIds)
    {
        string sourceString = source.ToString();
        return await context.SecurityRoleGroup
            .Include(srg => srg.SecurityGroup)
            .Include(srg => srg.SecurityRole)
            .Where(srg => srg.SecurityGroup.Source == sourceString && externalGroupIds.AsEnumerable().Contains(srg.SecurityGroup.ExternalId))
            .Select(g => g.SecurityRole)
            .ToListAsync();
    }

    /// <summary>
    /// Matches the external id across every source and LDAP configuration and returns the first row
    /// found, or null when none matches.
    /// </summary>
    public async Task<SecurityGroup> GetGroupByIDPId(ApplicationDbContext context, string externalId)
    {
        return await context.SecurityGroups.FirstOrDefaultAsync(g => g.ExternalId == externalId).ConfigureAwait(false);
    }

    public async Task<SecurityGroup> GetGroupByInternalId(ApplicationDbContext context, int internalId)
    {
        return await context.SecurityGroups.FirstOrDefaultAsync(g => g.Id == internalId).ConfigureAwait(false);
    }

    /// <summary>
    /// The result is loaded with no tracking, so changes made to it are not saved by this context's
    /// `SaveChanges` unless the entity is attached first. Each optional argument that has a value
    /// narrows the match further.
    /// </summary>
    public async Task<SecurityGroup> GetGroupByExternalIdAsync(ApplicationDbContext context, string externalId, IDPSource? source = null, int? ldapConnectionConfigurationId = null)
    {
        IQueryable<SecurityGroup> query = context.SecurityGroups
            .AsNoTracking()
            .Where(x => x.ExternalId == externalId);

        if (source.HasValue)
        {
            query = query.Where(x => x.Source == source.Value.ToString());
        }

        if (ldapConnectionConfigurationId.HasValue)
        {
            query = query.Where(x => x.LdapConnectionConfigurationId == ldapConnectionConfigurationId.Value);
        }

        return await query.FirstOrDefaultAsync();
    }

    /// <summary>
    /// An empty `externalIds` produces an empty list. Returned groups are untracked, like those
    /// from `GetGroupByExternalIdAsync`.
    /// </summary>
    public async Task<List<SecurityGroup>> GetGroupsByExternalIdsAsync(ApplicationDbContext context, IEnumerable<string> externalIds, IDPSource? source = null)
    {
        IQueryable<SecurityGroup> query = context.SecurityGroups
            .AsNoTracking()
            .Where(x => externalIds.Contains(x.ExternalId));

        if (source.HasValue)
        {
            query = query.Where(x => x.Source == source.Value.ToString());
        }

        return await query.ToListAsync();
    }

    public async Task<SecurityGroup> GetGroupByName(ApplicationDbContext context, string name)
    {
        return await context.SecurityGroups.FirstOrDefaultAsync(g => g.Name == name).ConfigureAwait(false);
    }

    public async Task<IEnumerable<SecurityGroup>> GetGroupsBySource(ApplicationDbContext context, IDPSource source)
    {
        return await context.SecurityGroups.Where(g => g.Source == source.ToString()).ToListAsync().ConfigureAwait(false);
    }

    public async Task<IEnumerable<SecurityGroup>> GetGroupsByIdAsync(ApplicationDbContext context, IEnumerable<int> groupIds)
    {
        return await context.SecurityGroups.Where(x => groupIds.Contains(x.Id)).ToListAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// A null or empty id array returns an empty list without querying. Otherwise a group must
    /// match all three conditions: its external id, the Ldap source and the given LDAP
    /// configuration.
    /// </summary>
    public async Task<List<SecurityGroup>> GetGroupsByLdapIdsAsync(ApplicationDbContext context, string[] externalIds, int ldapConnectionConfigurationId)
    {
        if (externalIds == null || !externalIds.Any())
        {
            return new List<SecurityGroup>();
        }

        var ldapSourceString = IDPSource.Ldap.ToString();
        return await context.SecurityGroups
            .Where(x => externalIds.AsEnumerable().Contains(x.ExternalId) &&
                        x.Source == ldapSourceString &&
                        x.LdapConnectionConfigurationId == ldapConnectionConfigurationId)
            .ToListAsync();
    }


    /// <summary>
    /// A sort property of "roles", in any letter case, goes to `GetGroupsSortedOnRolesCountAsync`.
    /// Any other sort property is passed to `PaginateAsync` together with the filters built below.
    /// </summary>
    public async Task<PaginatedItems<SecurityGroup>> GetGroupsAsync(ApplicationDbContext context, int? roleId, string query, string sortProperty, bool sortAsc, int skip, int take, int? ldapConnectionConfigurationId = null, string source = null)
    {
        IQueryable<SecurityGroup> groups = context.SecurityGroups.AsQueryable();

        if (!sortProperty.IsNullOrEmpty() && sortProperty.ToLower().Equals("roles"))
        {
            return await GetGroupsSortedOnRolesCountAsync(context, roleId, query, sortAsc, skip, take, ldapConnectionConfigurationId, source);
        }

        if (ldapConnectionConfigurationId.HasValue)
        {
            groups = groups.Where(x => x.LdapConnectionConfigurationId == ldapConnectionConfigurationId.Value);
        }

        if (!string.IsNullOrEmpty(source))
        {
            groups = groups.Where(x => x.Source == source);
        }

        Expression<Func<SecurityGroup, bool>> queryFilter;

        // The ids of groups linked to the role are loaded in a separate query first, and the group
        // query is then limited to those ids.
        if (roleId.HasValue)
        {
            List<int> filteredGroupIds = await context.SecurityRoleGroup
                .Where(rg => rg.SecurityRoleId == roleId.Value)
                .Select(rg => rg.SecurityGroupId)
                .ToListAsync()
                .ConfigureAwait(false);

            groups = groups.Where(group => filteredGroupIds.Contains(group.Id));
        }

        // The name search is passed to `PaginateAsync` as a filter instead of being applied here;
        // an empty search passes null.
        queryFilter = string.IsNullOrEmpty(query)
            ? null
            : group => group.Name.Contains(query);

        return await groups.PaginateAsync(skip, take, queryFilter, sortProperty: sortProperty, sortAsc: sortAsc).ConfigureAwait(false);
    }

    /// <summary>
    /// Applies the same filters as `GetGroupsAsync`, but the role filter runs as a subquery. Each
    /// group is paired with its number of role links and sorted on that count; ties are broken by
    /// ascending `Id` so that pages stay stable.
    /// </summary>
    private async Task<PaginatedItems<SecurityGroup>> GetGroupsSortedOnRolesCountAsync(ApplicationDbContext context, int? roleId, string query, bool sortAsc, int skip, int take, int? ldapConnectionConfigurationId, string source)
    {
        IQueryable<SecurityGroup> groups = context.SecurityGroups.AsQueryable();
        if (ldapConnectionConfigurationId.HasValue)
            groups = groups.Where(x => x.LdapConnectionConfigurationId == ldapConnectionConfigurationId.Value);
        if (!string.IsNullOrEmpty(source))
            groups = groups.Where(x => x.Source == source);
        if (roleId.HasValue)
            groups = groups.Where(g => context.SecurityRoleGroup.Any(rg => rg.SecurityGroupId == g.Id && rg.SecurityRoleId == roleId.Value));
        if (!string.IsNullOrEmpty(query))
            groups = groups.Where(g => g.Name.Contains(query));

        var counted = groups.Select(g => new { Group = g, RolesCount = context.SecurityRoleGroup.Count(rg => rg.SecurityGroupId == g.Id) });
        var sorted = sortAsc ? counted.OrderBy(x => x.RolesCount).ThenBy(x => x.Group.Id) : counted.OrderByDescending(x => x.RolesCount).ThenBy(x => x.Group.Id);
        IQueryable<SecurityGroup> page = sorted.Select(x => x.Group);
        // Zero for both `skip` and `take` returns every matching group. Otherwise the values are
        // validated first; for example, skip 20 and take 10 return sorted positions 21 to 30.
        if (skip != 0 || take != 0)
        {
            PaginationExtensions.ValidatePaginationParameter(skip, take);
            page = page.Skip(skip).Take(take);
        }

        // `TotalCount` counts the filtered groups before paging, so it reflects every match rather
        // than the size of the page.
        return new PaginatedItems<SecurityGroup> { Items = await page.ToListAsync().ConfigureAwait(false), TotalCount = await groups.CountAsync().ConfigureAwait(false) };
    }

    public async Task DeleteGroupAsync(ApplicationDbContext context, SecurityGroup group)
    {
        // Affected users are updated while the group still exists. The group is then removed and
        // everything is saved in one call.
        await UpdateLastEffectiveRoleListChangeForAffectedUsersByGroupId(context, group.Id);

        context.SecurityGroups.Remove(group);
        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Ids with no matching group are skipped, so the returned list holds only the groups that were
    /// actually deleted.
    /// </summary>
    public async Task<List<SecurityGroup>> DeleteGroupsByIdAsync(ApplicationDbContext context, int[] groupIds, string[] sources)
    {
        List<SecurityGroup> groups = await context.SecurityGroups
            .Where(x => groupIds.AsEnumerable().Contains(x.Id))
            .ToListAsync()
            .ConfigureAwait(false);

        // If any loaded group's source is not in `sources`, the method throws before any change,
        // and nothing is deleted.
        if (groups.Any(x => !sources.Contains(x.Source)))
        {
            throw new ManagementServer.ErrorHandling.Exceptions.InvalidArgumentException(ErrorCode.UserGroupUnsupportedSource, nameof(groupIds), "One of the groups is not supported for deletion");
        }

        await UpdateLastEffectiveRoleListChangeForAffectedUsersByGroupId(context, groups.Select(g => g.Id).ToList());

        context.SecurityGroups.RemoveRange(groups);
        await context.SaveChangesAsync().ConfigureAwait(false);

        return groups;
    }

    /// <summary>
    /// Replaces all of the user's memberships: existing links are removed and the new ones added,
    /// and both are persisted by one `SaveChanges`. An empty list leaves the user in no groups.
    /// </summary>
    public async Task AssignUserToGroups(ApplicationDbContext context, SecurityUser user, List<SecurityGroup> groups)
    {
        var currentUserToGroupMaps = await context.SecurityUserGroups.Where(x => x.SecurityUser.Id == user.Id).ToListAsync();
        context.SecurityUserGroups.RemoveRange(currentUserToGroupMaps);
        foreach (SecurityGroup group in groups)
        {
            context.SecurityUserGroups.Add(new SecurityUserGroup { SecurityUserId = user.Id, SecurityGroupId = group.Id });
        }

        await context.SaveChangesAsync().ConfigureAwait(false);
        // The user's role-change marker is updated only after the new memberships have been saved.
        await UpdateLastEffectiveRoleListChangeByUserId(context, user.Id);
    }

    /// <summary>
    /// Matches external ids across all sources. Ids with no matching group are ignored, so the user
    /// ends up only in the groups that were found.
    /// </summary>
    public async Task AssignUserToGroupsByGroupExternalIds(ApplicationDbContext context, SecurityUser user, List<string> groupExternalIds)
    {
        var currentUserToGroupMaps = await context.SecurityUserGroups.Where(x => x.SecurityUser.Id == user.Id).ToListAsync();
        context.SecurityUserGroups.RemoveRange(currentUserToGroupMaps);

        List<SecurityGroup> groups = await context.SecurityGroups.Where(g => groupExternalIds.Contains(g.ExternalId)).ToListAsync().ConfigureAwait(false);
        foreach (SecurityGroup group in groups)
        {
            context.SecurityUserGroups.Add(new SecurityUserGroup { SecurityUserId = user.Id, SecurityGroupId = group.Id });
        }

        await context.SaveChangesAsync().ConfigureAwait(false);
        await UpdateLastEffectiveRoleListChangeByUserId(context, user.Id);
    }
}
