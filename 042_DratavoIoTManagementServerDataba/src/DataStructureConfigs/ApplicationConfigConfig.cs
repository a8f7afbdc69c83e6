/*
 * Maps ApplicationConfig to the database through EF Core. Rows are keyed on their Key string, and
 * the primary key constraint gets an explicit name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class ApplicationConfigConfig : IEntityTypeConfiguration<ApplicationConfig>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<ApplicationConfig> builder)
        {
            builder.HasKey(e => e.Key).HasName("PK_dbo.ApplicationConfigs");

            // Caps the key column at 128 characters, so any key must fit that length to be stored.
            builder.Property(e => e.Key).HasMaxLength(128);
        }
        #endregion
    }
}
