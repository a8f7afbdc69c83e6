/*
 * Configures EmailTemplate with a named key, an indexed link to its rule, a required
 * RecipientsString column, and a Recipients property that is not mapped.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class EmailTemplateConfig : IEntityTypeConfiguration<EmailTemplate>
{
    public void Configure(EntityTypeBuilder<EmailTemplate> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.EmailTemplates");

        builder.HasIndex(e => e.RuleId, "IX_RuleId");

        // IsRequired makes the column non-nullable, so a template cannot be saved without a
        // RecipientsString value.
        builder.Property(e => e.RecipientsString).IsRequired();

        builder.HasOne(d => d.Rule).WithMany()
            .HasForeignKey(d => d.RuleId)
            .HasConstraintName("FK_dbo.EmailTemplates_dbo.Rules_RuleId");

        // Recipients is left out of the model, and only RecipientsString is stored.
        builder.Ignore(e => e.Recipients);
    }
}
