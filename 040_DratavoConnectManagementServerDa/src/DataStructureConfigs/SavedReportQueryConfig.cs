namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;
    using Dratavo.Connect.ManagementServer.DataStructures.Reports;


    /// <summary>Represents the entity configuration for <see cref="SavedReportQuery"/>.</summary>
    public class SavedReportQueryConfig : IEntityTypeConfiguration<SavedReportQuery>
    {
        /// <summary>Configures the entity type for <see cref="SavedReportQuery"/>.</summary>
        /// <param name="builder">The builder being used to configure the entity type for <see cref="SavedReportQuery"/>.</param>
        public void Configure(EntityTypeBuilder<SavedReportQuery> builder)
        {
            // The table name is set explicitly and does not depend on EF's pluralising or DbSet
            // naming.
            builder.ToTable("SavedReportQueries");

            builder.HasKey(e => e.Id).HasName("PK_dbo.SavedReportQueries");

            // Both id lists are unmapped, so they are never loaded from or saved to
            // SavedReportQueries and cannot be used in LINQ queries sent to SQL.
            builder.Ignore(e => e.ExcludedNoIndexPropertyIds);

            builder.Ignore(e => e.IncludedNoIndexPropertyIds);
        }
    }
}
