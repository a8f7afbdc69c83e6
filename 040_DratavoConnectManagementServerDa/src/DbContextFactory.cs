/*
 * Produces ApplicationDbContext instances from one set of options fixed when the factory is built.
 * Every create call returns a new context with the shared timeout.
 */
namespace Dratavo.Connect.ManagementServer.Database
{
    public class DbContextFactory : DbContextFactoryBase<ApplicationDbContext>, IMsDbContextFactory
    {
        public bool IsReadOnly { get; set; }
        public Config DbConfig { get; private set; }

        public DbContextFactory()
        {
            // Must run before the next line, because ManagementServerConnection is only filled in
            // by ReadAll.
            Config.ReadAll();
            SetConnectionString(Config.ManagementServerConnection);
        }
        
        public DbContextFactory(string connectionString, bool isReadOnly)
        {
            IsReadOnly = isReadOnly;
            SetConnectionString(connectionString);
        }
        
        public ApplicationDbContext Create() =>
            new ApplicationDbContext(dbContextOptions, IsReadOnly, Config.DbCommandTimeoutSeconds);
        
        public ApplicationDbContext CreateNewApplicationDbContext() =>
            new ApplicationDbContext(dbContextOptions, IsReadOnly, Config.DbCommandTimeoutSeconds);

        /// <summary>
        /// Builds fresh options from the given string and uses the given read-only flag, ignoring
        /// both of the factory's own settings.
        /// </summary>
        public ApplicationDbContext CreateNewApplicationDbContextForRemoteDb(string remoteConnectionString, bool isReadOnly) => 
            new ApplicationDbContext(GetDbContextOptions(remoteConnectionString), isReadOnly, Config.DbCommandTimeoutSeconds);
    }
}
