/*
 * Maps DeviceStatusFlagHistory with a named key, a composite DeviceId/EditDate index, a
 * 250-character Comment, and a user foreign key that cascades deletes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;


namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class DeviceStatusFlagHistoryConfig : IEntityTypeConfiguration<DeviceStatusFlagHistory>
{
    #region Public Methods
    public void Configure(EntityTypeBuilder<DeviceStatusFlagHistory> builder)
    {
        _ = builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceStatusFlagHistories");

        // DeviceId comes first, so this index serves lookups by device alone and by device
        // filtered or ordered on EditDate, such as one device's history by date.
        _ = builder.HasIndex(e => new { e.DeviceId, e.EditDate }, "IX_DeviceIdEditDate");

        _ = builder.HasIndex(e => e.UserId, "IX_UserId");

        _ = builder.Property(e => e.Comment).HasMaxLength(250);

        _ = builder.HasOne(d => d.User)
                    .WithMany()
                    .HasForeignKey(d => d.UserId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .HasConstraintName("FK_dbo.DeviceStatusFlagHistories_dbo.SecurityUsers_UserId");
    }
    #endregion
}
