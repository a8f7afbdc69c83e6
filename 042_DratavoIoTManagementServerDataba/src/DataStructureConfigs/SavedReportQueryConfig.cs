/*
 * Maps SavedReportQuery to the SavedReportQueries table with a named primary key, and keeps two
 * id-list properties out of the database model.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Reports;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SavedReportQueryConfig : IEntityTypeConfiguration<SavedReportQuery>
    {
        public void Configure(EntityTypeBuilder<SavedReportQuery> builder)
        {
            builder.ToTable("SavedReportQueries");

            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.SavedReportQueries");

            // Ignored properties get no column, so neither id list is saved or loaded by EF Core;
            // they hold only what code sets in memory.
            builder.Ignore(e => e.ExcludedNoIndexPropertyIds);

            builder.Ignore(e => e.IncludedNoIndexPropertyIds);
        }
    }
}
