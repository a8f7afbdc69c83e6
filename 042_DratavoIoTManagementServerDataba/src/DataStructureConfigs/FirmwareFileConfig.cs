/*
 * Maps FirmwareFile for Entity Framework Core by capping the sizes of its text columns and
 * declaring its two one-to-many link collections, each tied back to the file through the
 * FirmwareFileId foreign key on the link rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.FirmwareFiles;
using System;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class FirmwareFileConfig : IEntityTypeConfiguration<FirmwareFile>
    {
        public void Configure(EntityTypeBuilder<FirmwareFile> builder)
        {
            builder.Property(x => x.Name)
                   .HasMaxLength(256);

            builder.Property(x => x.Version)
                   .HasMaxLength(256);

            builder.Property(x => x.FileStoreLocation)
                   .HasMaxLength(512);

            // FirmwareFileToDeviceTypeConfig and FirmwareFileToModelConfig declare these same
            // relationships from the link side, and EF Core merges each pair into a single
            // relationship.
            builder.HasMany(x => x.FirmwareFileToDeviceTypes)
                   .WithOne(x => x.FirmwareFile)
                   .HasForeignKey(x => x.FirmwareFileId);

            builder.HasMany(x => x.FirmwareFileToModels)
                   .WithOne(x => x.FirmwareFile)
                   .HasForeignKey(x => x.FirmwareFileId);

            builder.Property(x => x.Description)
                   .HasMaxLength(450);
        }
    }
}
