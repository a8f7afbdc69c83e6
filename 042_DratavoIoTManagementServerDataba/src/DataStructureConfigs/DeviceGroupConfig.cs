/*
 * Maps device groups for EF Core. Each group points through named foreign keys to a parent group
 * in the same table and to a user, and the table declares a trigger.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class DeviceGroupConfig : IEntityTypeConfiguration<DeviceGroup>
    {
        public void Configure(EntityTypeBuilder<DeviceGroup> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.DeviceGroups");

            // Declaring the trigger lets EF Core change the SQL it issues when saving to this
            // table, because SQL Server does not allow triggers together with the plain OUTPUT
            // clause EF Core otherwise uses.
            builder.ToTable("DeviceGroups", tb => tb.HasTrigger("TR_DeviceGroups_IDU_EnsureClosure"));

            builder.HasIndex(e => e.ParentId, "IX_ParentId");

            builder.HasIndex(e => e.UserId, "IX_UserId");

            builder.Property(e => e.Description).HasMaxLength(256);

            builder.Property(e => e.GroupName).HasMaxLength(100);

            builder.Property(e => e.Tag).HasMaxLength(100);

            // WithMany() with no navigation makes this link, like the user link below, one-way: a
            // group reaches its parent but keeps no list of its children.
            builder.HasOne(d => d.Parent)
                .WithMany()
                .HasForeignKey(d => d.ParentId)
                .HasConstraintName("FK_dbo.DeviceGroups_dbo.DeviceGroups_ParentId");

            builder.HasOne(d => d.User)
                .WithMany()
                .HasForeignKey(d => d.UserId)
                .HasConstraintName("FK_dbo.DeviceGroups_dbo.SecurityUsers_UserId");
        }
    }
}
