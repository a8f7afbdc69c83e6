using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Provides file operation service for Management server.
/// </summary>
public interface IMsFileStoreService
{
    /// <summary>
    /// Find the dependencies for files identified by the list of file tokens.
    /// </summary>
    Task<EntityDependencyView> GetFileTokenDependencies(ApplicationDbContext dbContext, IReadOnlyList<string> fileTokens, int take);
}
