/*
 * Exposes the ViewRuleFileTokens view as a keyless ViewRuleFileToken entity, used for queries only
 * since keyless entities are not tracked or saved.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Views;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class ViewRuleFileTokensConfig : IEntityTypeConfiguration<ViewRuleFileToken>
    {
        public void Configure(EntityTypeBuilder<ViewRuleFileToken> builder)
        {
            builder.HasNoKey().ToView("ViewRuleFileTokens");

        }       
    }
}
