/*
 * Maps InventoryReport for Entity Framework Core with a named primary key, a 250-character limit
 * on Name, and named indexes on Name, on the last update time and on the start and finish times of
 * the last and previous searches.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs {
    public class InventoryReportConfig : IEntityTypeConfiguration<InventoryReport> {
        public void Configure(EntityTypeBuilder<InventoryReport> builder) {
            builder.HasKey(e => e.Id).HasName("PK_dbo.InventoryReports");

            builder.HasIndex(e => e.LastSearchFinishedAt, "IX_LastSearchFinishedAt");

            builder.HasIndex(e => e.LastSearchStartedAt, "IX_LastSearchStartedAt");

            builder.HasIndex(e => e.LastUpdatedTime, "IX_LastUpdatedTime");

            builder.HasIndex(e => e.Name, "IX_Name");

            builder.HasIndex(e => e.PreviousSearchFinishedAt, "IX_PreviousSearchFinishedAt");

            builder.HasIndex(e => e.PreviousSearchStartedAt, "IX_PreviousSearchStartedAt");

            // Name is both indexed and bounded here, so the index covers a column of at most 250
            // characters.
            builder.Property(e => e.Name).HasMaxLength(250);
        }
    }
}
