using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
///     Provides all database operation for <see cref="DataStructures.Permissions.SecurityUser"/>
/// </summary>
public partial class SecurityDatabaseService : ISecurityDatabaseService
{
    /// <summary>
    ///     Returns the ids of users that no longer have any effective security role
    /// </summary>
    public async Task<IReadOnlyList<int>> GetDeletedUserReferencesAsync(ApplicationDbContext context) =>
        await context.SecurityUsers.Select(u => u.Id)
                     .Where(userId => !context.ViewSecurityUserEffectiveSecurityRoles.Any(x => x.SecurityUserId == userId))
                     .ToListAsync();
}
