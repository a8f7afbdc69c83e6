/*
 * Maps SavedSearch to the SavedSearches table with a named key on Id and marks Query and
 * SearchType as required.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.SavedSearches;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class SavedSearchesConfig : IEntityTypeConfiguration<SavedSearch>
{
    #region Public Methods
    public void Configure(EntityTypeBuilder<SavedSearch> builder)
    {
        _ = builder.ToTable("SavedSearches");
        _ = builder.HasKey(e => e.Id).HasName("PK_dbo.SavedSearches");

        // IsRequired makes the column non-nullable, so inserting a search with a null Query is
        // rejected by the database.
        _ = builder.Property(e => e.Query).IsRequired();
        _ = builder.Property(e => e.SearchType).IsRequired();
    }
    #endregion Public Methods
}
