namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;
    using Dratavo.Connect.ManagementServer.DataStructures.Reports;


    /// <summary>Represents the entity configuration for <see cref="SavedReportQueryColumn"/>.</summary>
    public class SavedReportQueryColumnConfig : IEntityTypeConfiguration<SavedReportQueryColumn>
    {
        /// <summary>Configures the entity type for <see cref="SavedReportQueryColumn"/>.</summary>
        /// <param name="builder">The builder being used to configure the entity type for <see cref="SavedReportQueryColumn"/>.</param>
        public void Configure(EntityTypeBuilder<SavedReportQueryColumn> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.SavedReportQueryColumns");

            // The index name must match the existing one and is not the EF-generated default.
            builder.HasIndex(e => e.SavedReportQueryId, "IX_SavedReportQueryId");

            // With no OnDelete, EF's convention applies: a required SavedReportQueryId cascades
            // deletes of the query to its columns.
            builder.HasOne(d => d.SavedReportQuery)
                .WithMany()
                .HasForeignKey(d => d.SavedReportQueryId)
                .HasConstraintName("FK_dbo.SavedReportQueryColumns_dbo.SavedReportQueries_SavedReportQueryId");
        }
    }
}
