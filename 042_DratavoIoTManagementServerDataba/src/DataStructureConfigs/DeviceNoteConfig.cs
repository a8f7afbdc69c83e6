/*
 * Maps DeviceNote to the DeviceNotes table, where each note refers to one device and one user
 * through indexed foreign keys with named constraints. Icon and Subject get column length limits.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class DeviceNoteConfig : IEntityTypeConfiguration<DeviceNote>
{
    public void Configure(EntityTypeBuilder<DeviceNote> builder)
    {
        // The table name is set explicitly, so it does not depend on the DbSet property name or on
        // the entity class name.
        builder.ToTable("DeviceNotes");

        builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceNotes");

        builder.HasIndex(e => e.DeviceId, "IX_DeviceId");

        builder.HasIndex(e => e.UserId, "IX_UserId");

        // Icon is sized to 100 characters and Subject to 255.
        builder.Property(e => e.Icon).HasMaxLength(100);
        builder.Property(e => e.Subject).HasMaxLength(255);

        // Both relationships use WithMany() without a collection, so neither Device nor User can
        // navigate to its notes, and notes are reached from DeviceNote itself.
        builder.HasOne(d => d.Device).WithMany()
            .HasForeignKey(d => d.DeviceId)
            .HasConstraintName("FK_dbo.DeviceNotes_dbo.Devices_DeviceId");

        builder.HasOne(d => d.User).WithMany()
            .HasForeignKey(d => d.UserId)
            .HasConstraintName("FK_dbo.DeviceNotes_dbo.SecurityUsers_UserId");
    }
}
