/*
 * Indexes FirmwareFileToModel rows by FirmwareFileId and links each row to its FirmwareFile; the
 * foreign key property itself is set in FirmwareFileConfig, which declares this relationship from
 * the other end.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.FirmwareFiles;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class FirmwareFileToModelConfig : IEntityTypeConfiguration<FirmwareFileToModel>
    {
        public void Configure(EntityTypeBuilder<FirmwareFileToModel> builder)
        {
            builder.HasIndex(e => e.FirmwareFileId, "IX_FirmwareFileId");

            builder.HasOne(x => x.FirmwareFile)
                   .WithMany(x => x.FirmwareFileToModels);
        }
    }
}
