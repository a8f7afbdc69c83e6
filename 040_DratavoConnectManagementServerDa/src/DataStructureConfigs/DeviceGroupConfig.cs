/*
 * Maps DeviceGroup to the DeviceGroups table with a named key, lookup indexes on ParentId and
 * UserId, and length limits on its text columns. It also sets two named foreign keys: a
 * self-reference to a parent group and a link to a security user.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;


namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class DeviceGroupConfig : IEntityTypeConfiguration<DeviceGroup>
{
    #region Public Methods
    public void Configure(EntityTypeBuilder<DeviceGroup> builder)
    {
        _ = builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceGroups");

        // This only records that a trigger exists, so EF Core can adjust the SQL it generates when
        // saving; the trigger's logic is not defined in this model.
        _ = builder.ToTable("DeviceGroups",
                            tb => tb.HasTrigger("TR_DeviceGroups_IDU_EnsureClosure"));

        _ = builder.HasIndex(e => e.ParentId, "IX_ParentId");

        _ = builder.HasIndex(e => e.UserId, "IX_UserId");

        _ = builder.Property(e => e.Description).HasMaxLength(256);

        _ = builder.Property(e => e.GroupName).HasMaxLength(100);

        _ = builder.Property(e => e.Tag).HasMaxLength(100);

        // ParentId points at another row of the same table; WithMany() with no argument means
        // DeviceGroup exposes no collection of its child groups.
        _ = builder.HasOne(d => d.Parent)
                    .WithMany()
                    .HasForeignKey(d => d.ParentId)
                    .HasConstraintName("FK_dbo.DeviceGroups_dbo.DeviceGroups_ParentId");

        _ = builder.HasOne(d => d.User)
                    .WithMany()
                    .HasForeignKey(d => d.UserId)
                    .HasConstraintName("FK_dbo.DeviceGroups_dbo.SecurityUsers_UserId");
    }
    #endregion
}
