/*
 * Maps the License entity, setting its key name, two column lengths and a SQL-side default for
 * ActivationId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class LicenseConfig : IEntityTypeConfiguration<License>
{
    public void Configure(EntityTypeBuilder<License> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.Licenses");

        builder.Property(e => e.Key)
            .HasMaxLength(256);
        // The default is SQL text evaluated by the database and only applies when EF leaves the
        // column out of the insert.
        builder.Property(e => e.ActivationId)
            .HasDefaultValueSql("((0))");
        builder.Property(e => e.SFAssetReferenceId)
            .HasMaxLength(80);
    }
}
