/*
 * Configures FeatureToggle with a primary key on Id under a fixed constraint name and leaves every
 * other column to EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class FeatureToggleConfig : IEntityTypeConfiguration<FeatureToggle>
{
    public void Configure(EntityTypeBuilder<FeatureToggle> builder)
    {
        _ = builder.HasKey(e => e.Id)
            .HasName("PK_dbo.FeatureToggles");
    }
}
