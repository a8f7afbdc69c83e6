/*
 * Maps ViewRuleCertTemplate as a keyless, query-only entity read from the ViewRuleCertTemplates
 * database view.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Views;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;
public class ViewRuleCertTemplatesConfig : IEntityTypeConfiguration<ViewRuleCertTemplate>
{
    public void Configure(EntityTypeBuilder<ViewRuleCertTemplate> builder)
    {
        _ = builder.HasNoKey()
            .ToView("ViewRuleCertTemplates");
    }
}
