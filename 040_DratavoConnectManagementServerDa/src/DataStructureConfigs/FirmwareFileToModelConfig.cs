/*
 * Configures FirmwareFileToModel with a named index on FirmwareFileId and its many-to-one link to
 * FirmwareFile, the relationship FirmwareFileConfig declares from the other end.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.FirmwareFiles;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class FirmwareFileToModelConfig : IEntityTypeConfiguration<FirmwareFileToModel>
{
    public void Configure(EntityTypeBuilder<FirmwareFileToModel> builder)
    {
        _ = builder.HasIndex(e => e.FirmwareFileId, "IX_FirmwareFileId");

        _ = builder.HasOne(x => x.FirmwareFile)
          .WithMany(x => x.FirmwareFileToModels);
    }
}
