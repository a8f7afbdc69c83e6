/*
 * Maps SMS templates to the SMSTemplates table, each linked to one rule through RuleId, with fixed
 * key, index and constraint names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;
public class SMSTemplateConfig : IEntityTypeConfiguration<SMSTemplate>
{
    public void Configure(EntityTypeBuilder<SMSTemplate> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.SMSTemplates");

        builder.ToTable("SMSTemplates");

        builder.HasIndex(e => e.RuleId, "IX_RuleId");
        builder.Property(e => e.RecipientsString).IsRequired();

        // WithMany() takes no argument, so Rule exposes no collection of its templates and the
        // link is navigable only from the template.
        builder.HasOne(d => d.Rule).WithMany().HasForeignKey(d => d.RuleId).HasConstraintName("FK_dbo.SMSTemplates_dbo.Rules_RuleId");

        // Recipients is kept out of the model; only RecipientsString, which must be non-null, is
        // persisted.
        builder.Ignore(e => e.Recipients);
    }
}
