/*
 * Maps ViewRuleFileToken as a keyless, query-only entity read from the ViewRuleFileTokens database
 * view.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Views;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;
public class ViewRuleFileTokensConfig : IEntityTypeConfiguration<ViewRuleFileToken>
{
    public void Configure(EntityTypeBuilder<ViewRuleFileToken> builder)
    {
        _ = builder.HasNoKey()
            .ToView("ViewRuleFileTokens");
    }
}
