/*
 * Maps DeviceImage to the database by naming its primary key constraint and limiting the size of
 * the Name column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class DeviceImageConfig : IEntityTypeConfiguration<DeviceImage>
{
    public void Configure(EntityTypeBuilder<DeviceImage> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceImages");

        // The Name column is sized to 150 characters.
        builder.Property(e => e.Name).HasMaxLength(150);
    }
}
