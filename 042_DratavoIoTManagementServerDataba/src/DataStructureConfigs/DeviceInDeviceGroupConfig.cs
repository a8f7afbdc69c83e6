/*
 * Configures DeviceInDeviceGroup as a join row between a device and a device group. It has its own
 * Id key, an index on each foreign key column, and two many-to-one relationships whose constraint
 * names are fixed strings.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class DeviceInDeviceGroupConfig : IEntityTypeConfiguration<DeviceInDeviceGroup>
{
    public void Configure(EntityTypeBuilder<DeviceInDeviceGroup> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceInDeviceGroups");

        builder.HasIndex(e => e.DeviceGroupId, "IX_DeviceGroupId");

        builder.HasIndex(e => e.DeviceId, "IX_DeviceId");

        // WithMany() is empty, so DeviceGroup has no collection of these rows, and the link can
        // only be navigated from this side.
        builder.HasOne(d => d.DeviceGroup).WithMany().HasForeignKey(d => d.DeviceGroupId)
            .HasConstraintName("FK_dbo.DeviceInDeviceGroups_dbo.DeviceGroups_DeviceGroupId");

        // Unlike the group side, Device has a DeviceInDeviceGroups collection, so a device can be
        // loaded together with its group memberships.
        builder.HasOne(d => d.Device).WithMany(p => p.DeviceInDeviceGroups).HasForeignKey(d => d.DeviceId)
            .HasConstraintName("FK_dbo.DeviceInDeviceGroups_dbo.Devices_DeviceId");
    }
}
