/*
 * Indexes both key columns of the FirmwareFileToDeviceType link rows and ties each row to its
 * FirmwareFile.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.FirmwareFiles;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class FirmwareFileToDeviceTypeConfig : IEntityTypeConfiguration<FirmwareFileToDeviceType>
    {
        public void Configure(EntityTypeBuilder<FirmwareFileToDeviceType> builder)
        {
            // Index names only have to be unique within one table, so FirmwareFileToModelConfig
            // can reuse IX_FirmwareFileId on its own table.
            builder.HasIndex(e => e.FirmwareFileId, "IX_FirmwareFileId");

            builder.HasIndex(e => e.DeviceTypeId, "IX_DeviceTypeId");

            // No foreign key is named here; it comes from the HasForeignKey call in
            // FirmwareFileConfig for this same relationship.
            builder.HasOne(x => x.FirmwareFile)
                   .WithMany(x => x.FirmwareFileToDeviceTypes);
        }
    }
}
