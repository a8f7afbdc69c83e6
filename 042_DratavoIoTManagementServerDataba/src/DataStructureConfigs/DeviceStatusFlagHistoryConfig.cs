/*
 * Configures DeviceStatusFlagHistory rows with a named key, a composite index on device and edit
 * date, an index on the user, a length limit on Comment, and a cascading link to the user.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class DeviceStatusFlagHistoryConfig : IEntityTypeConfiguration<DeviceStatusFlagHistory>
{
    public void Configure(EntityTypeBuilder<DeviceStatusFlagHistory> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceStatusFlagHistories");

        // Column order matters here: with DeviceId first, the index serves filters on a device
        // alone, and also a device combined with an EditDate range or ordering.
        builder.HasIndex(e => new { e.DeviceId, e.EditDate }, "IX_DeviceIdEditDate");

        builder.HasIndex(e => e.UserId, "IX_UserId");

        builder.Property(e => e.Comment).HasMaxLength(250);

        // Because of the cascade, deleting a user also deletes all history rows that refer to that
        // user.
        builder.HasOne(d => d.User).WithMany()
            .HasForeignKey(d => d.UserId)
            .OnDelete(DeleteBehavior.Cascade)
            .HasConstraintName("FK_dbo.DeviceStatusFlagHistories_dbo.SecurityUsers_UserId");
    }
}
