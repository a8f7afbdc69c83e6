/*
 * Maps property-based group mapping rows: a named key and indexes, length limits on the IP address
 * and name template columns, SQL defaults, and two foreign keys, one to the creating security user
 * and one to the target device group. SourceGroupIds stays in memory only.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class PropertyBasedGroupMapingConfig : IEntityTypeConfiguration<PropertyBasedGroupMaping>
    {
        #region IEntityTypeConfiguration<PropertyBasedGroupMaping> Members

        public void Configure(EntityTypeBuilder<PropertyBasedGroupMaping> builder)
        {
            builder.ToTable("PropertyBasedGroupMapings");
            builder.HasKey(e => e.Id).HasName("PK_dbo.PropertyBasedGroupMapings");
            // The index names are given explicitly, so EF Core uses these names instead of
            // generating its own.
            builder.HasIndex(e => e.CreatedByUserId, "IX_CreatedByUserId");
            builder.HasIndex(e => e.TargetGroupId, "IX_TargetGroupId");
            builder.Property(e => e.IpAddressFrom).HasMaxLength(128);
            builder.Property(e => e.IpAddressMask).HasMaxLength(128);
            builder.Property(e => e.IpAddressTo).HasMaxLength(128);
            builder.Property(e => e.CreatedByUserId).HasDefaultValueSql("((0))");
            // A row inserted without a creation date receives this fixed literal, not the current
            // time.
            builder.Property(e => e.CreationDate).HasDefaultValueSql("('0001-01-01T00:00:00.000+00:00')");
            builder.Property(e => e.MappingProperty).HasDefaultValueSql("((0))");
            builder.Property(e => e.AutoNameTemplate).HasMaxLength(1024);

            builder.HasOne(d => d.CreatedByUser)
                .WithMany()
                .HasForeignKey(d => d.CreatedByUserId)
                .HasConstraintName("FK_dbo.PropertyBasedGroupMapings_dbo.SecurityUsers_CreatedByUserId");

            builder.HasOne(d => d.TargetGroup)
                .WithMany()
                .HasForeignKey(d => d.TargetGroupId)
                .HasConstraintName("FK_dbo.PropertyBasedGroupMapings_dbo.DeviceGroups_TargetGroupId");

            // This property is not mapped to any column. Values set on it are not saved and are
            // lost when the entity is reloaded.
            builder.Ignore(e => e.SourceGroupIds);
        }

        #endregion
    }
}
