namespace Dratavo.Connect.ManagementServer.Database
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/aspnet/core/data/entity-framework-6#multiple-active-result-sets-mars
    /// We cannot have multiple readers/writers as only one of the readers/writers is maintained using singletonService.
    /// Adding MultipleActiveResultSets will still not allow you to do two read operation in parallel.
    /// Every other concurrent read/write also would throw a single threaded error.
    /// So our recommended solution to mark the service to be singleton is to use dbContext factory methods to retrieve the dbContext object.
    ///
    /// Workflows using MARS:
    /// Could cause deadlock if within a dbContext lifetime, multiple data collections are done parallely (in parallel foreach).
    /// For e.g. ProgressController, guaranteed to be executed onced. So changed to IDbContextFactory to prevent crashes incase new operations
    /// are performed in future affecting the thread safety of existing workflow.
    /// </summary>
    public interface IMsDbContextFactory
    {
        /// <summary>
        /// Creates a new application DB context.
        /// Caution: Do not use this new DBContext object to update the Management server configurations!
        /// </summary>
        /// <returns>New database context object</returns>
        ApplicationDbContext CreateNewApplicationDbContext();

        /// <summary>
        /// Builds a context for the given connection string instead of the configured one;
        /// isReadOnly asks for a read-only context. Each call returns a new context, so parallel
        /// work should take one per thread, as explained above, and the caller disposes it.
        /// </summary>
        ApplicationDbContext CreateNewApplicationDbContextForRemoteDb(string remoteConnectionString, bool isReadOnly);
    }
}
