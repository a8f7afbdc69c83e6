/*
 * Maps the history of custom migrations to the _CustomMigrationHistory table, with an Id key and a
 * required MigrationId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.CustomMigrations;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class CustomMigrationHistoryEntityConfig : IEntityTypeConfiguration<CustomMigrationHistoryEntity>
{
    public void Configure(EntityTypeBuilder<CustomMigrationHistoryEntity> builder)
    {
        builder.ToTable("_CustomMigrationHistory");
        builder.HasKey(e => e.Id).HasName("PK_dbo.Id");

        // MigrationId cannot be null and is capped at 150 characters, so every history row names
        // its migration.
        builder.Property(e => e.MigrationId)
            .HasMaxLength(150)
            .IsRequired();
    }
}
