/*
 * Maps the ApplicationConfig entity for EF Core, keying each row by its Key string, which is
 * capped at 128 characters, and giving the primary key constraint a fixed name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class ApplicationConfigConfig : IEntityTypeConfiguration<ApplicationConfig>
    {
        public void Configure(EntityTypeBuilder<ApplicationConfig> builder)
        {
            builder.HasKey(e => e.Key)
                .HasName("PK_dbo.ApplicationConfigs");

            builder.Property(e => e.Key).HasMaxLength(128);
        }
    }
}
