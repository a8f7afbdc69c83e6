/*
 * Maps ViewRuleCertTemplate as a keyless entity over the ViewRuleCertTemplates view; EF Core reads
 * such rows without tracking them and cannot insert or update them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Views;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class ViewRuleCertTemplatesConfig : IEntityTypeConfiguration<ViewRuleCertTemplate>
    {
        public void Configure(EntityTypeBuilder<ViewRuleCertTemplate> builder)
        {
            builder.HasNoKey().ToView("ViewRuleCertTemplates");

        }       
    }
}
