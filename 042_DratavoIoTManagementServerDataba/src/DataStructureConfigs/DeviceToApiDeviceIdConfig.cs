/*
 * Maps DeviceToApiDeviceId, which holds an ApiDeviceId string for a device and protocol instance.
 * It has a composite index over both ids and cascading foreign keys to Device and
 * ProtocolInstance.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class DeviceToApiDeviceIdConfig : IEntityTypeConfiguration<DeviceToApiDeviceId>
{
    public void Configure(EntityTypeBuilder<DeviceToApiDeviceId> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceToApiDeviceIds");

        // The index is not declared unique, so the database accepts several rows for the same
        // device and protocol instance pair.
        builder.HasIndex(e => new { e.DeviceId, e.ProtocolInstanceId }, "IX_DeviceId_ProtocolInstanceId");
            
        builder.Property(e => e.ApiDeviceId).HasMaxLength(100);
            
        // HasOne<T>() with no navigation property links by foreign key alone. Deleting a device,
        // or a protocol instance, also deletes its mapping rows through the cascade.
        builder.HasOne<Device>().WithMany()
            .HasForeignKey(d => d.DeviceId)
            .OnDelete(DeleteBehavior.Cascade)
            .HasConstraintName("FK_dbo.DeviceToApiDeviceIds_dbo.Devices_DeviceId");
        builder.HasOne<ProtocolInstance>().WithMany()
            .HasForeignKey(d => d.ProtocolInstanceId)
            .OnDelete(DeleteBehavior.Cascade)
            .HasConstraintName("FK_dbo.DeviceToApiDeviceIds_dbo.ProtocolInstances_ProtocolInstanceId");
    }
}
