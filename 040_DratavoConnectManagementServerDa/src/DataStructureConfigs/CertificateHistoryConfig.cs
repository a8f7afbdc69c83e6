/*
 * Maps CertificateHistory rows with the same column lengths and the same SerialNumber and
 * DeleteOnDeploy defaults as the certificate mapping, adds indexes on GeneratedDateTime and
 * DeviceId, and configures no relationships.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class CertificateHistoryConfig : IEntityTypeConfiguration<CertificateHistory>
    {
        public void Configure(EntityTypeBuilder<CertificateHistory> builder)
        {
            // No key name is given, so EF Core uses its conventional primary key name.
            builder.HasKey(e => e.Id);

            builder.HasIndex(e => e.GeneratedDateTime, "IX_GeneratedDateTime");

            // The index is named IX_AssociatedDeviceId even though the property it covers is
            // DeviceId.
            builder.HasIndex(e => e.DeviceId, "IX_AssociatedDeviceId");

            builder.Property(e => e.CertificateLocation).HasMaxLength(512);

            builder.Property(e => e.CommonName).HasMaxLength(512);

            builder.Property(e => e.Description).HasMaxLength(256);

            builder.Property(e => e.IssuedBy).HasMaxLength(512);

            builder.Property(e => e.KeyLocation).HasMaxLength(512);

            builder.Property(e => e.KeyPassword).HasMaxLength(256);

            builder.Property(e => e.SerialNumber)
                .IsRequired()
                .HasDefaultValueSql("('')");

            builder.Property(e => e.Thumbprint).HasMaxLength(256);

            builder.Property(e => e.DeleteOnDeploy)
                .HasDefaultValueSql("((0))");
        }
    }
}
