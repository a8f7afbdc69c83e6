using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.Installer
{
    /// <summary>
    /// Context of the device installer database: installer packages per runtime and the installer
    /// data encryption key.
    /// </summary>
    public class InstallerDbContext : DbContext
    {
        public InstallerDbContext(DbContextOptions contextOptions)
            : base(contextOptions)
        {
        }

        public virtual DbSet<InstallerPackage> InstallerPackages { get; set; }
        public virtual DbSet<DataEncryptionKey> DataEncryptionKeys { get; set; }
    }
}
