/*
 * Maps GroupMappingsCustomAttribute rows to the GroupMappingsCustomAttributes table and ties each
 * row to a property-based group mapping through MappingId and to a stored property through
 * StoredPropertyId. The key, index and foreign key constraints get explicit names, so EF Core uses
 * these names instead of generating its own.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class GroupMappingsCustomAttributeConfig : IEntityTypeConfiguration<GroupMappingsCustomAttribute>
    {
        public void Configure(EntityTypeBuilder<GroupMappingsCustomAttribute> builder)
        {
            builder.ToTable("GroupMappingsCustomAttributes");

            builder.HasKey(e => e.Id).HasName("PK_dbo.GroupMappingsCustomAttributes");

            builder.HasIndex(e => e.AttributeId, "IX_AttributeId");

            builder.Property(e => e.AttributeId)
                .HasMaxLength(256);

            builder.HasOne(d => d.PropertyBasedGroupMapping)
                .WithMany(p => p.GroupMappingsCustomAttributes)
                .HasForeignKey(d => d.MappingId)
                .HasConstraintName("FK_dbo.GroupMappingsCustomAttributes_dbo.PropertyBasedGroupMapings_MappingId");

            // WithMany() without an argument gives StoredProperty no collection of these
            // attributes, so the link can be followed only from the attribute side.
            builder.HasOne(d => d.StoredProperty)
                .WithMany()
                .HasForeignKey(d => d.StoredPropertyId)
                .HasConstraintName("FK_dbo.GroupMappingsCustomAttributes_dbo.StoredProperties_StoredPropertyId");
        }
    }
}
