using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DeviceTypeDefinition
{
    /// <summary>
    /// Context of the device type definition database: it keeps the latest imported DTD package.
    /// </summary>
    public class DtdDbContext : DbContext
    {
        public DtdDbContext(DbContextOptions contextOptions)
            : base(contextOptions)
        {
        }

        public virtual DbSet<DtdPackage> DtdPackages { get; set; }
    }
}
