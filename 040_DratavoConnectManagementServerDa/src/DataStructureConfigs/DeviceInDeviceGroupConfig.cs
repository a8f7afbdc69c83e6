/*
 * Maps DeviceInDeviceGroup as a row linking one device to one device group. The row has its own Id
 * key rather than a composite key, and both indexes are non-unique, so neither the key nor the
 * indexes prevent the same device/group pair from appearing twice.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class DeviceInDeviceGroupConfig : IEntityTypeConfiguration<DeviceInDeviceGroup>
{
    #region Public Methods
    public void Configure(EntityTypeBuilder<DeviceInDeviceGroup> builder)
    {
        _ = builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceInDeviceGroups");

        _ = builder.HasIndex(e => e.DeviceGroupId, "IX_DeviceGroupId");

        _ = builder.HasIndex(e => e.DeviceId, "IX_DeviceId");

        _ = builder.HasOne(d => d.DeviceGroup)
                    .WithMany()
                    .HasForeignKey(d => d.DeviceGroupId)
                    .HasConstraintName("FK_dbo.DeviceInDeviceGroups_dbo.DeviceGroups_DeviceGroupId");

        // Unlike the group side, this relationship is paired with Device.DeviceInDeviceGroups, so
        // a device's memberships can be reached from the device.
        _ = builder.HasOne(d => d.Device)
                    .WithMany(p => p.DeviceInDeviceGroups)
                    .HasForeignKey(d => d.DeviceId)
                    .HasConstraintName("FK_dbo.DeviceInDeviceGroups_dbo.Devices_DeviceId");
    }
    #endregion
}
