/*
 * Configures GroupMappingsCustomAttribute with its table name, key, a length limit on AttributeId
 * and an index on it. It also sets two many-to-one relationships: to its property-based group
 * mapping through MappingId and to a stored property through StoredPropertyId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class GroupMappingsCustomAttributeConfig : IEntityTypeConfiguration<GroupMappingsCustomAttribute>
{
    public void Configure(EntityTypeBuilder<GroupMappingsCustomAttribute> builder)
    {
        _ = builder.ToTable("GroupMappingsCustomAttributes");

        _ = builder.HasKey(e => e.Id)
            .HasName("PK_dbo.GroupMappingsCustomAttributes");

        _ = builder.HasIndex(e => e.AttributeId, "IX_AttributeId");

        _ = builder.Property(e => e.AttributeId).HasMaxLength(256);

        // The foreign key column is MappingId rather than a name built from the
        // PropertyBasedGroupMapping navigation, so HasForeignKey has to name it.
        _ = builder.HasOne(d => d.PropertyBasedGroupMapping).WithMany(p => p.GroupMappingsCustomAttributes)
            .HasForeignKey(d => d.MappingId)
            .HasConstraintName("FK_dbo.GroupMappingsCustomAttributes_dbo.PropertyBasedGroupMapings_MappingId");

        // StoredProperty has no collection pointing back to these attributes.
        _ = builder.HasOne(d => d.StoredProperty).WithMany()
            .HasForeignKey(d => d.StoredPropertyId)
            .HasConstraintName("FK_dbo.GroupMappingsCustomAttributes_dbo.StoredProperties_StoredPropertyId");
    }
}
