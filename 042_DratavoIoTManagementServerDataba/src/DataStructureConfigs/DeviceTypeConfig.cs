/*
 * Configures DeviceType with database-side defaults for its flags and enums, a renamed profile
 * column, a self-referencing parent link, and OemGroup left out of the model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class DeviceTypeConfig : IEntityTypeConfiguration<DeviceType>
{
    public void Configure(EntityTypeBuilder<DeviceType> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceTypes2");

        // When a property holds its CLR default, EF Core leaves it out of the INSERT, so the
        // database default of zero is applied instead.
        builder.Property(e => e.Deactivated).HasDefaultValueSql("((0))");
        builder.Property(e => e.DeactivatedByUser).IsRequired().HasDefaultValueSql("((0))");
        builder.Property(e => e.RemoteControlCapability).HasDefaultValue(RemoteControlCapability.None);
        builder.Property(e => e.CredentialType).HasDefaultValue(ProtocolCredentialType.None);
        // DeviceJsonProfile is stored in a column named DeviceProfile, and queries and migrations
        // use that column name.
        builder.Property(e => e.DeviceJsonProfile).HasColumnName("DeviceProfile");

        // ParentId points to another DeviceType, which lets device types form a hierarchy. Parent
        // has no inverse collection.
        builder.HasOne(d => d.Parent).WithMany().HasForeignKey(d => d.ParentId)
            .HasConstraintName("FK_dbo.DeviceTypes2_dbo.DeviceTypes2_ParentId");

        // OemGroup is not mapped, so EF Core neither reads it from nor writes it to the database.
        builder.Ignore(e => e.OemGroup);
    }
}
