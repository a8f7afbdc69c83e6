using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Contract for finding which entities still refer to stored files.
/// </summary>
public interface IMsFileStoreService
{
    /// <summary>
    /// Find the dependencies that depend on file token
    /// </summary>
    /// <param name="dbContext">Database context</param>
    /// <param name="fileTokens">File tokens to check the dependency</param>
    /// <param name="take">The max number of the dependency to return</param>
    Task<EntityDependencyView> GetFileTokenDependencies(ApplicationDbContext dbContext, IReadOnlyList<string> fileTokens, int take);
}
