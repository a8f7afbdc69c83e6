/*
 * Sets FeatureToggle's primary key to Id with the constraint name PK_dbo.FeatureToggles; all other
 * columns of the entity follow Entity Framework Core conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class FeatureToggleConfig : IEntityTypeConfiguration<FeatureToggle>
    {
        public void Configure(EntityTypeBuilder<FeatureToggle> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.FeatureToggles");
        }
    }
}
