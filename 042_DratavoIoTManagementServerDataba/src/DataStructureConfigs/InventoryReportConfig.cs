/*
 * Maps InventoryReport with a named primary key, a 250-character Name, and separate non-unique
 * indexes on Name and on each of its search and update timestamps.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class InventoryReportConfig : IEntityTypeConfiguration<InventoryReport>
    {
        public void Configure(EntityTypeBuilder<InventoryReport> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.InventoryReports");

            // The start and finish times of the last and previous searches each get their own
            // index, so queries can filter or sort reports by any one of these times.
            builder.HasIndex(e => e.LastSearchFinishedAt, "IX_LastSearchFinishedAt");

            builder.HasIndex(e => e.LastSearchStartedAt, "IX_LastSearchStartedAt");

            builder.HasIndex(e => e.LastUpdatedTime, "IX_LastUpdatedTime");

            builder.HasIndex(e => e.Name, "IX_Name");

            builder.HasIndex(e => e.PreviousSearchFinishedAt, "IX_PreviousSearchFinishedAt");

            builder.HasIndex(e => e.PreviousSearchStartedAt, "IX_PreviousSearchStartedAt");

            builder.Property(e => e.Name)
                .HasMaxLength(250);
        }
    }
}
