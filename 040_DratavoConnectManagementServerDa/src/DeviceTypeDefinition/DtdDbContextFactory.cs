namespace Dratavo.Connect.ManagementServer.Database.DeviceTypeDefinition
{
    /// <summary>
    /// Builds contexts for the device type definition database from one connection string.
    /// </summary>
    public class DtdDbContextFactory : DbContextFactoryBase<DtdDbContext>, IDtdDbContextFactory
    {
        public DtdDbContextFactory(string connectionString)
        {
            SetConnectionString(connectionString);
        }

        public DtdDbContext CreateNewDtdDbContext() => new DtdDbContext(dbContextOptions);
    }
}
