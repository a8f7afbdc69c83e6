/*
 * Keeps user-to-group links in step with LDAP membership lists, and reads or replaces the device
 * groups and device types assigned to roles. Each LDAP sync method loads the current link rows and
 * compares their external ids with the incoming ids. It then removes stale links and adds links
 * only to users or groups that already exist under the same LDAP connection configuration. It also
 * calls the UpdateLastEffectiveRoleListChange helpers for the users affected. The role update
 * methods replace a role's whole set of rows, and the write methods save through the caller's
 * context themselves.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <inheritdoc cref="ISecurityDatabaseService" />
public partial class SecurityDatabaseService : ISecurityDatabaseService
{
    /// <inheritdoc />
    public async Task ReassignUserToLdapExternalGroupsAsync(
        ApplicationDbContext context,
        SecurityUser user,
        IEnumerable<string> groupExternalIds,
        int ldapConnectionConfigurationId)
    {
        // Only links to LDAP groups of this connection configuration are loaded, so the user's
        // groups from other sources or other configurations are never removed below.
        var currentGroups = await context.SecurityUserGroups
            .Include(x => x.SecurityGroup)
            .Where(x =>
                x.SecurityUser.Id == user.Id &&
                x.SecurityGroup.Source == IDPSource.Ldap.ToString() &&
                x.SecurityGroup.LdapConnectionConfigurationId == ldapConnectionConfigurationId)
            .ToListAsync();

        var existedExternalIds = currentGroups.Select(x => x.SecurityGroup.ExternalId).ToHashSet();
        // Example: current links {A, B} and incoming {B, C} remove the link to A and add C, but
        // only if a group with ExternalId C exists for this configuration.
        var groupRefsToDelete = currentGroups.Where(x => !groupExternalIds.Contains(x.SecurityGroup.ExternalId)).ToList();
        if (groupRefsToDelete.Count > 0)
        {
            // The timestamp helper runs only when at least one link is being removed.
            await UpdateLastEffectiveRoleListChangeByUserId(context, user.Id);
            context.SecurityUserGroups.RemoveRange(groupRefsToDelete);
        }

        var externalGroupIdsToAdd = groupExternalIds
            .Where(x => !existedExternalIds.Contains(x))
            .ToList();

        // Incoming ids with no matching LDAP group in this configuration are skipped; no group is
        // created for them.
        var externalGroupsToAdd = await context.SecurityGroups
            .Where(x =>
                externalGroupIdsToAdd.Contains(x.ExternalId) &&
                x.Source == IDPSource.Ldap.ToString() &&
                x.LdapConnectionConfigurationId == ldapConnectionConfigurationId)
            .ToListAsync();

        foreach (var group in externalGroupsToAdd)
        {
            context.SecurityUserGroups.Add(new SecurityUserGroup
            {
                SecurityUserId = user.Id, 
                SecurityGroupId = group.Id
            });
        }

        // This runs separately from the removal branch, so the helper is called twice when links
        // are both removed and added.
        if (externalGroupsToAdd.Count > 0)
        {
            await UpdateLastEffectiveRoleListChangeByUserId(context, user.Id);
        }
        
        // One save commits the removals and additions together.
        await context.SaveChangesAsync();
    }

    /// <inheritdoc />
    public async Task ReassignUsersToLdapExternalGroupAsync(
        ApplicationDbContext context,
        SecurityGroup group,
        IEnumerable<string> usersExternalIds,
        int ldapConnectionConfigurationId)
    {
        // This loads every link of the group, with no filter on the user's source or LDAP
        // configuration. Any member whose ExternalId is missing from the incoming list loses the
        // link.
        var currentUsers = await context.SecurityUserGroups
            .Include(x => x.SecurityUser)
            .Where(x => x.SecurityGroupId == group.Id)
            .ToListAsync();

        var existedExternalIds = currentUsers.Select(x => x.SecurityUser.ExternalId).ToHashSet();
        var userRefsToDelete = currentUsers.Where(x => !usersExternalIds.Contains(x.SecurityUser.ExternalId)).ToList();

        // This passes the SecurityGroupId of each removed link, so the list holds this group's id
        // once per removal, or is empty when nothing is removed.
        await UpdateLastEffectiveRoleListChangeForAffectedUsersByGroupId(
            context,
            userRefsToDelete.Select(g => g.SecurityGroupId).ToList());
        context.SecurityUserGroups.RemoveRange(userRefsToDelete);

        var externalUserIdsToAdd = usersExternalIds
            .Where(x => !existedExternalIds.Contains(x))
            .ToList();

        var externalUsersToAdd = await context.SecurityUsers
            .Where(x =>
                externalUserIdsToAdd.Contains(x.ExternalId) &&
                x.Source == IDPSource.Ldap.ToString() &&
                x.LdapConnectionConfigurationId == ldapConnectionConfigurationId)
            .ToListAsync();

        foreach (var externalUser in externalUsersToAdd)
        {
            context.SecurityUserGroups.Add(new SecurityUserGroup
            {
                SecurityUserId = externalUser.Id,
                SecurityGroupId = group.Id
            });
        }

        // Links are saved first, then the helper is called with the ids of the newly linked users.
        await context.SaveChangesAsync();
        await UpdateLastEffectiveRoleListChangeByUserId(context, externalUsersToAdd.Select(x => x.Id).ToList());
    }

    /// <inheritdoc />    
    public async Task<IEnumerable<SecurityGroup>> GetGroupsByUserIdAsync(ApplicationDbContext context, int userId)
    {
        // The inner join yields the groups the user is linked to, or an empty list if there are
        // none.
        return await context.SecurityUserGroups.Where(u2g => u2g.SecurityUserId == userId)
            .Join(context.SecurityGroups, u2g => u2g.SecurityGroupId, g => g.Id, (u2g, g) => g).ToListAsync();
    }

    /// <inheritdoc />
    public Dictionary<int, List<int>> GetDeviceGroupsUserPerRoles(ApplicationDbContext context, IReadOnlyList<int> roleIds)
    {
        // The dictionary is keyed by role id. Roles without device group rows are absent, not
        // mapped to empty lists.
        return context.SecurityRoleDeviceGroups
            .Where(x => roleIds.Contains(x.SecurityRoleId))
            .GroupBy(x => x.SecurityRoleId)
            .ToDictionary(
                x => x.Key,
                x => x.Select(i => i.DeviceGroupId).ToList());
    }

    /// <inheritdoc />
    public List<int> GetRootDeviceGroupsByRoleIds(ApplicationDbContext context, IReadOnlyList<int> roleIds)
    {
        // This query is composed into the filter below rather than run here. If any given role has
        // access to all device groups, Any() is true and the result is empty. Otherwise the result
        // is the distinct device group ids across the roles.
        var rolesWithAllDevGroupsQuery = GetRoleIdsWithAllDeviceGroupAccessAsQuery(context, roleIds);
        return context.SecurityRoleDeviceGroups
            .Where(x => roleIds.Contains(x.SecurityRoleId) && !rolesWithAllDevGroupsQuery.Any())
            .Select(i => i.DeviceGroupId)
            .Distinct()
            .ToList();
    }

    /// <inheritdoc />
    public List<int> GetRootDeviceTypesByRoleIds(ApplicationDbContext context, IReadOnlyList<int> roleIds)
    {
        // This returns the distinct device type ids across all given roles, or an empty list when
        // none match.
        return context.SecurityRoleDeviceTypes
            .Where(x => roleIds.Contains(x.SecurityRoleId))
            .Select(i => i.DeviceTypeId)
            .Distinct()
            .ToList();
    }

    /// <inheritdoc />
    public IReadOnlyList<int> GetRoleIdsWithAccessToAllDeviceGroups(
        ApplicationDbContext context,
        IReadOnlyList<int> roleIds)
    {
        // This runs the shared all-device-groups query and keeps only the role ids.
        return GetRoleIdsWithAllDeviceGroupAccessAsQuery(context, roleIds)
            .Select(r => r.Id)
            .ToList();
    }

    /// <inheritdoc />    
    public async Task<List<int>> UpdateRoleDeviceGroupsAsync(
        ApplicationDbContext context,
        int roleId,
        IReadOnlyList<int> deviceGroupIds)
    {
        // The old ids are read before the delete so the caller receives the set the role had
        // before the change.
        var oldDeviceGroupIds = await context.SecurityRoleDeviceGroups
            .Where(rg => rg.SecurityRoleId == roleId)
            .Select(x => x.DeviceGroupId)
            .ToListAsync();

        // Existing rows are deleted first, so the call replaces the set instead of merging it. A
        // null or empty list leaves the role with no device groups.
        await context.DeleteWhereAsync<SecurityRoleDeviceGroup>(rg => rg.SecurityRoleId == roleId).ConfigureAwait(false);

        if (deviceGroupIds?.Count > 0)
        {
            context.SecurityRoleDeviceGroups.AddRange(deviceGroupIds.Select(groupId => new SecurityRoleDeviceGroup
            {
                SecurityRoleId = roleId,
                DeviceGroupId = groupId
            }));
        }

        await context.SaveChangesAsync().ConfigureAwait(false);

        return oldDeviceGroupIds;
    }

    /// <inheritdoc />
    public async Task<string> ComputeUniqueUserNameAsync(ApplicationDbContext context, string userName)
    {
        // All names beginning with the base name are loaded, which covers every suffixed
        // candidate, so the loop checks them in memory.
        var userNames = await context.SecurityUsers
            .Select(u => u.UserName)
            .Where(n => n.StartsWith(userName))
            .ToListAsync().ConfigureAwait(false);

        var newUserName = userName;
        var i = 1;
        // Example: with "jdoe" and "jdoe_1" taken, this tries "jdoe_1" and then "jdoe_2", and
        // returns "jdoe_2".
        while (userNames.Contains(newUserName)) 
            newUserName = $"{userName}_{i++}";
        
        return newUserName;
    }

    /// <inheritdoc />    
    public async Task UpdateRoleDeviceTypesAsync(
        ApplicationDbContext context,
        int roleId,
        IReadOnlyList<int> deviceTypeIds)
    {
        // This uses the same replace rule as device groups, but the previous set is not returned.
        await context.DeleteWhereAsync<SecurityRoleDeviceType>(rg => rg.SecurityRoleId == roleId).ConfigureAwait(false);

        if (deviceTypeIds?.Count > 0)
        {
            context.SecurityRoleDeviceTypes.AddRange(deviceTypeIds.Select(typeId => new SecurityRoleDeviceType
            {
                SecurityRoleId = roleId,
                DeviceTypeId = typeId
            }));
        }

        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task UpdateRoleLastModifiedAsync(
        ApplicationDbContext context,
        SecurityRole role,
        DateTimeOffset lastModified)
    {
        // For a tracked role, the property is changed and saved through the change tracker, which
        // also saves any other pending changes in the context.
        if (context.Entry(role).State != EntityState.Detached)
        {
            role.LastModified = lastModified;
            await context.SaveChangesAsync();
        }
        else
        {
            // For a detached role, a direct update is issued without loading the entity, and the
            // passed object's LastModified is left unchanged.
            await context.SecurityRoles
                .Where(e => e.Id == role.Id)
                .ExecuteUpdateAsync(s => s.SetProperty(e => e.LastModified, lastModified));
        }
    }

    /// <inheritdoc />
    public Dictionary<int, List<int>> GetDeviceTypesPerUserRoles(ApplicationDbContext context, IReadOnlyList<int> roleIds)
    {
        // This mirrors the device group mapping. It is keyed by role id, and roles without device
        // type rows are left out.
        return context.SecurityRoleDeviceTypes
            .Where(x => roleIds.Contains(x.SecurityRoleId))
            .GroupBy(x => x.SecurityRoleId)
            .ToDictionary(
                x => x.Key,
                x => x.Select(i => i.DeviceTypeId).ToList());
    }
}
