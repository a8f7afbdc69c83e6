/*
 * Maps ViewRuleActionConfiguration as a keyless entity read from the ViewRuleActionConfigurations
 * view.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Views;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;
public class ViewRuleActionConfigurationsConfig : IEntityTypeConfiguration<ViewRuleActionConfiguration>
{
    public void Configure(EntityTypeBuilder<ViewRuleActionConfiguration> builder)
    {
        _ = builder.HasNoKey()
            .ToView("ViewRuleActionConfigurations");

        // The generated-on-add setting applies only to inserts, which keyless entities never get
        // through SaveChanges.
        _ = builder.Property(e => e.RuleId)
            .ValueGeneratedOnAdd();
    }
}
