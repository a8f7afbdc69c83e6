namespace Dratavo.Connect.ManagementServer.Database.Installer
{
    /// <summary>
    /// Builds contexts for the device installer database from one connection string.
    /// </summary>
    public class InstallerDbContextFactory : DbContextFactoryBase<InstallerDbContext>, IInstallerDbContextFactory
    {
        public InstallerDbContextFactory(string connectionString)
        {
            SetConnectionString(connectionString);
        }

        public InstallerDbContext CreateNewInstallerDbContext() => new InstallerDbContext(dbContextOptions);
    }
}
