/*
 * Maps ViewRuleActionConfiguration as a keyless, untracked entity read from the
 * ViewRuleActionConfigurations view.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Views;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class ViewRuleActionConfigurationsConfig : IEntityTypeConfiguration<ViewRuleActionConfiguration>
    {
        public void Configure(EntityTypeBuilder<ViewRuleActionConfiguration> builder)
        {
            builder.HasNoKey().ToView("ViewRuleActionConfigurations");
            // RuleId is flagged as generated by the database, so EF Core expects its value to come
            // from the store.
            builder.Property(e => e.RuleId).ValueGeneratedOnAdd();

        }       
    }
}
