/*
 * Maps DataFromDevice rows to the table of the same name, keyed by Id. FileStoreLocation is capped
 * at 512 characters in the column definition.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.DeviceFiles;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class DataFromDeviceConfig : IEntityTypeConfiguration<DataFromDevice>
{
    public void Configure(EntityTypeBuilder<DataFromDevice> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.DataFromDevice");

        builder.ToTable("DataFromDevice");

        builder.Property(e => e.FileStoreLocation).HasMaxLength(512);
    }
}
