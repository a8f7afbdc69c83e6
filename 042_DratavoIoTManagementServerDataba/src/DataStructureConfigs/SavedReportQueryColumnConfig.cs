/*
 * Maps SavedReportQueryColumn rows, each owned by one SavedReportQuery through SavedReportQueryId.
 * The table has a named primary key and an index on that foreign key column.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Reports;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SavedReportQueryColumnConfig : IEntityTypeConfiguration<SavedReportQueryColumn>
    {
        public void Configure(EntityTypeBuilder<SavedReportQueryColumn> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.SavedReportQueryColumns");

            builder.HasIndex(e => e.SavedReportQueryId, "IX_SavedReportQueryId");

            // WithMany() leaves SavedReportQuery without a navigation to its columns, so a query's
            // columns are found by filtering on SavedReportQueryId.
            builder.HasOne(d => d.SavedReportQuery)
                .WithMany()
                .HasForeignKey(d => d.SavedReportQueryId)
                .HasConstraintName("FK_dbo.SavedReportQueryColumns_dbo.SavedReportQueries_SavedReportQueryId");
        }
    }
}
