/*
 * Entity Framework Core context that exposes seven entity sets and, in OnModelCreating, adds
 * column length limits, SQL Server datetimeoffset column types and a unique index on
 * FileMetadata.Token.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.FileStoreService.DataAccess.Models;

namespace Dratavo.Connect.FileStoreService.DataAccess
{
    public class FileStoreDbContext : DbContext
    {
        /// <summary>
        /// The provider and connection settings come in through the options; the constructor only
        /// hands them to the base class.
        /// </summary>
        public FileStoreDbContext(DbContextOptions<FileStoreDbContext> options)
            : base(options)
        {
        }

        public virtual DbSet<FileMetadata> FileMetadata { get; set; }
        public virtual DbSet<ApplicationConfig> ApplicationConfigs { get; set; }
        public virtual DbSet<DataEncryptionKey> DataEncryptionKeys { get; set; }
        public virtual DbSet<ConnectCertificate> ConnectCertificates { get; set; }
        public virtual DbSet<ServiceInstance> ServiceInstances { get; set; }
        public virtual DbSet<ProductInformation> ProductInformations { get; set; }
        public virtual DbSet<SynchronizedProcess> SynchronizedProcesses { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            
            modelBuilder.Entity<SynchronizedProcess>().Property(p => p.ProcessId).HasMaxLength(120);
            // datetimeoffset(7) keeps the time-zone offset and 100-nanosecond precision for both
            // the start and finish times.
            modelBuilder.Entity<SynchronizedProcess>().Property(e => e.LastStartTime).HasColumnType("datetimeoffset(7)");
            modelBuilder.Entity<SynchronizedProcess>().Property(e => e.LastFinishTime).HasColumnType("datetimeoffset(7)");

            modelBuilder.Entity<ServiceInstance>().Property(x => x.InstanceFqdn).HasMaxLength(500);

            modelBuilder.Entity<FileMetadata>().Property(x => x.Description).HasMaxLength(450);
            modelBuilder.Entity<FileMetadata>().Property(x => x.Token).HasMaxLength(40);

            // The database rejects two FileMetadata rows with the same Token, so SaveChanges fails
            // on a duplicate; the 40-character cap set above keeps this indexed column short.
            modelBuilder.Entity<FileMetadata>().HasIndex(e => e.Token)
                .IsUnique()
                .HasDatabaseName("IX_FileMetadata_Token");
        }
    }
}
