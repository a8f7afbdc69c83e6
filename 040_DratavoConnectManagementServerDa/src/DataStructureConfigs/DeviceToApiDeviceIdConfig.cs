/*
 * Maps DeviceToApiDeviceId, which holds an ApiDeviceId string of up to 100 characters for a device
 * and protocol instance. Both foreign keys cascade, so removing either the device or the protocol
 * instance also removes the mapping row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;


namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class DeviceToApiDeviceIdConfig : IEntityTypeConfiguration<DeviceToApiDeviceId>
{
    #region Public Methods
    public void Configure(EntityTypeBuilder<DeviceToApiDeviceId> builder)
    {
        _ = builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceToApiDeviceIds");

        // The composite index is not marked unique; it serves lookups by device, or by device and
        // protocol instance together.
        _ = builder.HasIndex(e => new { e.DeviceId, e.ProtocolInstanceId }, "IX_DeviceId_ProtocolInstanceId");

        _ = builder.Property(e => e.ApiDeviceId).HasMaxLength(100);

        // HasOne<Device>() with no lambda configures the relationship without any navigation
        // property, linking by the DeviceId column alone.
        _ = builder.HasOne<Device>()
                    .WithMany()
                    .HasForeignKey(o => o.DeviceId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .HasConstraintName("FK_dbo.DeviceToApiDeviceIds_dbo.Devices_DeviceId");

        _ = builder.HasOne<ProtocolInstance>()
                    .WithMany()
                    .HasForeignKey(o => o.ProtocolInstanceId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .HasConstraintName("FK_dbo.DeviceToApiDeviceIds_dbo.ProtocolInstances_ProtocolInstanceId");
    }
    #endregion
}
