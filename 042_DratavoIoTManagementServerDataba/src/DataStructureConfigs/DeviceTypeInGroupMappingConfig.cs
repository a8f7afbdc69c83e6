/*
 * Maps DeviceTypeInGroupMapping to its own table as a link between a device type and a group
 * mapping, with an index on each foreign key and relationships with named constraints.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class DeviceTypeInGroupMappingConfig : IEntityTypeConfiguration<DeviceTypeInGroupMapping>
{
    public void Configure(EntityTypeBuilder<DeviceTypeInGroupMapping> builder)
    {
        builder.ToTable("DeviceTypeInGroupMappings");

        builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceTypeInGroupMappings");

        builder.HasIndex(e => e.DeviceTypeId, "IX_DeviceTypeId");

        builder.HasIndex(e => e.GroupMappingId, "IX_GroupMappingId");

        // The foreign key is given as the string "DeviceTypeId" and there is no navigation
        // property, so this side exposes only the DeviceTypeId value and never a DeviceType
        // object.
        builder.HasOne<DeviceType>().WithMany().HasForeignKey("DeviceTypeId")
            .HasConstraintName("FK_dbo.DeviceTypeInGroupMappings_dbo.DeviceTypes_DeviceTypeId");

        // GroupMapping exposes DeviceTypesInGroupMapping, so a group mapping can be loaded
        // together with the device type links assigned to it.
        builder.HasOne(d => d.GroupMapping).WithMany(p => p.DeviceTypesInGroupMapping)
            .HasForeignKey(d => d.GroupMappingId)
            .HasConstraintName("FK_dbo.DeviceTypeInGroupMappings_dbo.PropertyBasedGroupMapings_GroupMappingId");
    }
}
