/*
 * Maps device data records for EF Core to the DataFromDevice table, keyed on Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.DeviceFiles;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class DataFromDeviceConfig : IEntityTypeConfiguration<DataFromDevice>
    {
        public void Configure(EntityTypeBuilder<DataFromDevice> builder)
        {
            builder.HasKey(e => e.Id)
               .HasName("PK_dbo.DataFromDevice");

            builder.ToTable("DataFromDevice");

            // The 512 limit sets the column size in the schema, so a database that enforces it
            // rejects longer FileStoreLocation values.
            builder.Property(e => e.FileStoreLocation).HasMaxLength(512);
        }
    }
}
