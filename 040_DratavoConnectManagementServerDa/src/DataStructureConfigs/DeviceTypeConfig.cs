/*
 * Configures DeviceType with its key and with database-side defaults for the deactivation flags
 * and two enum properties. It also renames one column, adds a self-referencing parent relationship
 * and leaves OemGroup unmapped.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class DeviceTypeConfig : IEntityTypeConfiguration<DeviceType>
{
    public void Configure(EntityTypeBuilder<DeviceType> builder)
    {
        _ = builder.HasKey(e => e.Id)
            .HasName("PK_dbo.DeviceTypes2");

        // The database supplies 0 when a row is inserted without a value for Deactivated or
        // DeactivatedByUser.
        _ = builder.Property(e => e.Deactivated)
            .HasDefaultValueSql("((0))");
        _ = builder.Property(e => e.DeactivatedByUser)
            .IsRequired()
            .HasDefaultValueSql("((0))");
        _ = builder.Property(e => e.RemoteControlCapability).HasDefaultValue(RemoteControlCapability.None);
        _ = builder.Property(e => e.CredentialType).HasDefaultValue(ProtocolCredentialType.None);
        // DeviceJsonProfile is stored in the column named DeviceProfile, so SQL against the table
        // must use that name.
        _ = builder.Property(e => e.DeviceJsonProfile).HasColumnName("DeviceProfile");

        // ParentId points back into the same table, which gives a device type an optional parent
        // device type; no child collection is mapped.
        _ = builder.HasOne(d => d.Parent).WithMany()
            .HasForeignKey(d => d.ParentId)
            .HasConstraintName("FK_dbo.DeviceTypes2_dbo.DeviceTypes2_ParentId");
        // OemGroup is not mapped to any column, so it is neither loaded nor saved.
        _ = builder.Ignore(e => e.OemGroup);
    }
}
