/*
 * Configures FirmwareFile with length limits on its text columns. It also sets two one-to-many
 * relationships, to FirmwareFileToDeviceType rows and to FirmwareFileToModel rows, each keyed by
 * FirmwareFileId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.FirmwareFiles;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class FirmwareFileConfig : IEntityTypeConfiguration<FirmwareFile>
{
    public void Configure(EntityTypeBuilder<FirmwareFile> builder)
    {
        _ = builder.Property(x => x.Name).HasMaxLength(256);
        _ = builder.Property(x => x.Version).HasMaxLength(256);
        _ = builder.Property(x => x.FileStoreLocation).HasMaxLength(512);

        // The link-entity configurations describe these same relationships from the other end, and
        // both sides must name the same navigation pair so that EF Core treats them as one
        // relationship.
        _ = builder.HasMany(x => x.FirmwareFileToDeviceTypes)
          .WithOne(x => x.FirmwareFile)
          .HasForeignKey(x => x.FirmwareFileId);

        _ = builder.HasMany(x => x.FirmwareFileToModels)
          .WithOne(x => x.FirmwareFile)
          .HasForeignKey(x => x.FirmwareFileId);

        _ = builder.Property(x => x.Description).HasMaxLength(450);
    }
}
