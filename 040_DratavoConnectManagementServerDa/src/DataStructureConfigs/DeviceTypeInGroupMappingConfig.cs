/*
 * Configures DeviceTypeInGroupMapping, a row that links a device type to a property-based group
 * mapping. It sets the table name, the key, an index on each foreign key and both relationships.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class DeviceTypeInGroupMappingConfig : IEntityTypeConfiguration<DeviceTypeInGroupMapping>
{
    public void Configure(EntityTypeBuilder<DeviceTypeInGroupMapping> builder)
    {
        _ = builder.ToTable("DeviceTypeInGroupMappings");

        _ = builder.HasKey(e => e.Id)
            .HasName("PK_dbo.DeviceTypeInGroupMappings");

        _ = builder.HasIndex(e => e.DeviceTypeId, "IX_DeviceTypeId");

        _ = builder.HasIndex(e => e.GroupMappingId, "IX_GroupMappingId");

        // HasOne<DeviceType>() without a navigation creates only the foreign key and its
        // constraint, so neither the mapping nor DeviceType gets a property for moving across the
        // link.
        _ = builder.HasOne<DeviceType>().WithMany()
            .HasForeignKey(d => d.DeviceTypeId)
            .HasConstraintName("FK_dbo.DeviceTypeInGroupMappings_dbo.DeviceTypes_DeviceTypeId");

        // GroupMapping's DeviceTypesInGroupMapping collection is the inverse of this relationship,
        // which lets the group side list its device types.
        _ = builder.HasOne(d => d.GroupMapping).WithMany(p => p.DeviceTypesInGroupMapping)
            .HasForeignKey(d => d.GroupMappingId)
            .HasConstraintName("FK_dbo.DeviceTypeInGroupMappings_dbo.PropertyBasedGroupMapings_GroupMappingId");
    }
}
