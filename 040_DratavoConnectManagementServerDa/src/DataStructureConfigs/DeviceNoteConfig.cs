/*
 * Maps DeviceNote to the DeviceNotes table, tying each note to a device and to a security user
 * through named foreign keys, with length limits on Icon and Subject. Neither relationship exposes
 * a collection on the device or user side.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;


namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class DeviceNoteConfig : IEntityTypeConfiguration<DeviceNote>
{
    #region Public Methods
    public void Configure(EntityTypeBuilder<DeviceNote> builder)
    {
        // ToTable comes before HasKey here, unlike the other configurations; the order does not
        // matter because each builder call configures a separate part of the model.
        _ = builder.ToTable("DeviceNotes");

        _ = builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceNotes");

        _ = builder.HasIndex(e => e.DeviceId, "IX_DeviceId");

        _ = builder.HasIndex(e => e.UserId, "IX_UserId");

        _ = builder.Property(e => e.Icon).HasMaxLength(100);

        _ = builder.Property(e => e.Subject).HasMaxLength(255);

        _ = builder.HasOne(d => d.Device)
                    .WithMany()
                    .HasForeignKey(d => d.DeviceId)
                    .HasConstraintName("FK_dbo.DeviceNotes_dbo.Devices_DeviceId");

        _ = builder.HasOne(d => d.User)
                    .WithMany()
                    .HasForeignKey(d => d.UserId)
                    .HasConstraintName("FK_dbo.DeviceNotes_dbo.SecurityUsers_UserId");
    }
    #endregion
}
