/*
 * Configures CertificateHistory with the same column limits and defaults as Certificate. It adds
 * indexes on GeneratedDateTime and DeviceId but defines no relationships and no custom key name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class CertificateHistoryConfig
        : IEntityTypeConfiguration<CertificateHistory>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<CertificateHistory> builder)
        {
            // No HasName is given here, so the primary key constraint takes EF Core's conventional
            // name rather than a PK_dbo. style name.
            builder.HasKey(e => e.Id);

            builder.HasIndex(e => e.GeneratedDateTime, "IX_GeneratedDateTime");

            // The index is named IX_AssociatedDeviceId although it covers DeviceId, so renaming
            // the property leaves the index name unchanged.
            builder.HasIndex(e => e.DeviceId, "IX_AssociatedDeviceId");

            builder.Property(e => e.CertificateLocation).HasMaxLength(512);

            builder.Property(e => e.CommonName).HasMaxLength(512);

            builder.Property(e => e.Description).HasMaxLength(256);

            builder.Property(e => e.IssuedBy).HasMaxLength(512);

            builder.Property(e => e.KeyLocation).HasMaxLength(512);

            builder.Property(e => e.KeyPassword).HasMaxLength(256);

            builder.Property(e => e.SerialNumber).IsRequired().HasDefaultValueSql("('')");

            builder.Property(e => e.Thumbprint).HasMaxLength(256);

            builder.Property(e => e.IsRenewed).HasDefaultValueSql("((0))");

            builder.Property(e => e.DeleteOnDeploy).HasDefaultValueSql("((0))");
        }

        #endregion
    }
}
