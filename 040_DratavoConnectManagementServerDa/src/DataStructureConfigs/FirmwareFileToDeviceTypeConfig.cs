/*
 * Configures FirmwareFileToDeviceType with named indexes on both foreign key columns and its
 * many-to-one link to FirmwareFile, the relationship FirmwareFileConfig declares from the file
 * side.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.FirmwareFiles;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class FirmwareFileToDeviceTypeConfig : IEntityTypeConfiguration<FirmwareFileToDeviceType>
{
    public void Configure(EntityTypeBuilder<FirmwareFileToDeviceType> builder)
    {
        _ = builder.HasIndex(e => e.FirmwareFileId, "IX_FirmwareFileId");

        // DeviceTypeId is indexed here, but no relationship to DeviceType is configured in this
        // class.
        _ = builder.HasIndex(e => e.DeviceTypeId, "IX_DeviceTypeId");

        _ = builder.HasOne(x => x.FirmwareFile)
          .WithMany(x => x.FirmwareFileToDeviceTypes);
    }
}
