/*
 * Holds shared helpers for the security database service: a logger, JSON options, a role query and
 * bulk stamps of LastEffectiveRoleListChange. The role query keeps the given roles that have no
 * device-group rows. The update helpers set the stamp to the current UTC time for users reached
 * through group memberships or by id. They use ExecuteUpdateAsync, so each runs at once in the
 * database without change tracking or SaveChanges, and yields the number of rows updated.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// <inheritdoc/>
/// </summary>
public partial class SecurityDatabaseService : ISecurityDatabaseService
{
    private readonly JsonSerializerOptions JsonSerializerOptions = Common.Json.JsonSerializerUtilities.DefaultOptions;

    private static readonly ILogger Log =
        Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    private static IQueryable<SecurityRole> GetRoleIdsWithAllDeviceGroupAccessAsQuery(
        ApplicationDbContext context,
        IReadOnlyList<int> roleIds)
    {
        // A role counts here when no SecurityRoleDeviceGroups row names it. Ids absent from
        // roleIds are excluded, so an empty list yields no roles.
        return context.SecurityRoles.Where(role => roleIds.Contains(role.Id) && !context.SecurityRoleDeviceGroups.Any(rolDevGroup => rolDevGroup.SecurityRoleId == role.Id));
    }

    private static Task<int> UpdateLastEffectiveRoleListChangeForAffectedUsersByGroupId(
        ApplicationDbContext context, int groupId)
    {
        // Users are affected only through a membership row for groupId, so a group without members
        // updates nothing and yields 0.
        IQueryable<SecurityUser> affectedUsers = context.SecurityUsers
            .Where(user => context.SecurityUserGroups.Any(ug => ug.SecurityUserId == user.Id && ug.SecurityGroupId == groupId));

        return affectedUsers.ExecuteUpdateAsync(m => m
            .SetProperty(e => e.LastEffectiveRoleListChange, DateTimeOffset.UtcNow));
    }

    private static Task<int> UpdateLastEffectiveRoleListChangeForAffectedUsersByGroupId(
        ApplicationDbContext context, IReadOnlyList<int> groupIds)
    {
        // Skips the database round trip when there are no groups, returning a completed 0.
        if (groupIds.Count < 1) return Task.FromResult(0);

        IQueryable<SecurityUser> affectedUsers = context.SecurityUsers
            .Where(user => context.SecurityUserGroups
                .Any(ug => ug.SecurityUserId == user.Id && groupIds.Contains(ug.SecurityGroupId)));

        return affectedUsers.ExecuteUpdateAsync(m => m
            .SetProperty(e => e.LastEffectiveRoleListChange, DateTimeOffset.UtcNow));
    }

    private static Task<int> UpdateLastEffectiveRoleListChangeByUserId(ApplicationDbContext context, int userId)
    {
        // An unknown userId matches no row, so the update yields 0.
        IQueryable<SecurityUser> users = context.SecurityUsers.Where(x => x.Id == userId);

        return users.ExecuteUpdateAsync(s => s
            .SetProperty(e => e.LastEffectiveRoleListChange, DateTimeOffset.UtcNow));
    }
}
