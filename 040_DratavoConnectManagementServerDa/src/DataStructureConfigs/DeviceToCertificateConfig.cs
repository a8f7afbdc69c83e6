/*
 * Maps the DeviceToCertificate link entity for Entity Framework Core with a primary key, one index
 * per foreign key column and two many-to-one relationships. The link to Certificate is paired with
 * its DeviceToCertificates collection, while the link to Device has no collection on the device
 * side.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class DeviceToCertificateConfig : IEntityTypeConfiguration<DeviceToCertificate>
{
    public void Configure(EntityTypeBuilder<DeviceToCertificate> builder)
    {
        // The key, index and constraint names are fixed strings in place of the names EF Core
        // would generate, so migrations and scripts that refer to them must use the same text.
        _ = builder.HasKey(e => e.Id)
             .HasName("PK_dbo.DeviceToCertificates");

        _ = builder.HasIndex(e => e.CertificateId, "IX_CertificateId");

        _ = builder.HasIndex(e => e.DeviceId, "IX_DeviceId");

        _ = builder.HasOne(d => d.Certificate).WithMany(p => p.DeviceToCertificates)
             .HasForeignKey(d => d.CertificateId)
             .HasConstraintName("FK_dbo.DeviceToCertificates_dbo.Certificates_CertificateId");

        _ = builder.HasOne(d => d.Device).WithMany()
             .HasForeignKey(d => d.DeviceId)
             .HasConstraintName("FK_dbo.DeviceToCertificates_dbo.Devices_DeviceId");
    }
}
