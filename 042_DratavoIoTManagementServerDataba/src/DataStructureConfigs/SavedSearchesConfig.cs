/*
 * Maps SavedSearch to the SavedSearches table with a named primary key and two required columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.IoT.ManagementServer.DataStructures.SavedSearches;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class SavedSearchesConfig : IEntityTypeConfiguration<SavedSearch>
{
    public void Configure(EntityTypeBuilder<SavedSearch> builder)
    {
        builder.ToTable("SavedSearches");

        builder.HasKey(e => e.Id)
            .HasName("PK_dbo.SavedSearches");

        // Both columns are created non-nullable, so the database rejects a SavedSearch whose Query
        // is null.
        builder.Property(e => e.Query).IsRequired();
        builder.Property(e => e.SearchType).IsRequired();
    }
}
