/*
 * Maps the PropertyBasedGroupMaping entity for Entity Framework Core onto the
 * PropertyBasedGroupMapings table, fixing key, index and foreign-key constraint names, column
 * limits and SQL defaults. EF calls Configure while it builds the model. The mapping links each
 * row to the user who created it and to a target device group, and keeps SourceGroupIds out of the
 * schema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class PropertyBasedGroupMapingConfig : IEntityTypeConfiguration<PropertyBasedGroupMaping>
    {
        public void Configure(EntityTypeBuilder<PropertyBasedGroupMaping> builder)
        {
            builder.ToTable("PropertyBasedGroupMapings");

            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.PropertyBasedGroupMapings");

            builder.HasIndex(e => e.CreatedByUserId, "IX_CreatedByUserId");

            builder.HasIndex(e => e.TargetGroupId, "IX_TargetGroupId");

            // The three IP address columns share a 128-character cap.
            builder.Property(e => e.IpAddressFrom).HasMaxLength(128);

            builder.Property(e => e.IpAddressMask).HasMaxLength(128);

            builder.Property(e => e.IpAddressTo).HasMaxLength(128);

            builder.Property(e => e.CreatedByUserId).HasDefaultValueSql("((0))");

            // A row inserted without CreationDate gets this earliest possible timestamp instead of
            // NULL.
            builder.Property(e => e.CreationDate).HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");

            builder.Property(e => e.MappingProperty).HasDefaultValueSql("((0))");

            builder.Property(e => e.AutoNameTemplate).HasMaxLength(1024);

            // WithMany() takes no argument, so users and groups hold no collection of mappings,
            // and the link can be navigated only from the mapping side.
            builder.HasOne(d => d.CreatedByUser)
                .WithMany()
                .HasForeignKey(d => d.CreatedByUserId)
                .HasConstraintName("FK_dbo.PropertyBasedGroupMapings_dbo.SecurityUsers_CreatedByUserId");

            builder.HasOne(d => d.TargetGroup)
                .WithMany()
                .HasForeignKey(d => d.TargetGroupId)
                .HasConstraintName("FK_dbo.PropertyBasedGroupMapings_dbo.DeviceGroups_TargetGroupId");

            // SourceGroupIds has no column, so its value is not saved and queries do not fill it.
            builder.Ignore(e => e.SourceGroupIds);
        }
    }
}
