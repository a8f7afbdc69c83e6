/*
 * Configures DeviceToCertificate as a link between a certificate and a device, with a named key,
 * an index on each foreign key and two relationships with named constraints.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class DeviceToCertificateConfig : IEntityTypeConfiguration<DeviceToCertificate>
{
    public void Configure(EntityTypeBuilder<DeviceToCertificate> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceToCertificates");

        builder.HasIndex(e => e.CertificateId, "IX_CertificateId");

        builder.HasIndex(e => e.DeviceId, "IX_DeviceId");

        // Certificate exposes a DeviceToCertificates collection, so a certificate can be loaded
        // with its device links, while Device gets no inverse collection.
        builder.HasOne(d => d.Certificate).WithMany(p => p.DeviceToCertificates).HasForeignKey(d => d.CertificateId)
            .HasConstraintName("FK_dbo.DeviceToCertificates_dbo.Certificates_CertificateId");

        // No OnDelete is set, so deleting a device follows EF Core's default behaviour, which
        // depends on whether DeviceId is nullable.
        builder.HasOne(d => d.Device).WithMany()
            .HasForeignKey(d => d.DeviceId)
            .HasConstraintName("FK_dbo.DeviceToCertificates_dbo.Devices_DeviceId");
    }
}
