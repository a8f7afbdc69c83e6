/*
 * Configures EmailTemplate with its key, an index and many-to-one relationship on RuleId, a
 * required RecipientsString column and an unmapped Recipients property.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class EmailTemplateConfig : IEntityTypeConfiguration<EmailTemplate>
{
    public void Configure(EntityTypeBuilder<EmailTemplate> builder)
    {
        _ = builder.HasKey(e => e.Id)
            .HasName("PK_dbo.EmailTemplates");

        _ = builder.HasIndex(e => e.RuleId, "IX_RuleId");

        // IsRequired makes the column non-nullable, so saving a template whose RecipientsString is
        // null fails.
        _ = builder.Property(e => e.RecipientsString).IsRequired();

        _ = builder.HasOne(d => d.Rule).WithMany()
            .HasForeignKey(d => d.RuleId)
            .HasConstraintName("FK_dbo.EmailTemplates_dbo.Rules_RuleId");

        // Recipients is left out of the model; only RecipientsString is stored.
        _ = builder.Ignore(e => e.Recipients);
    }
}
