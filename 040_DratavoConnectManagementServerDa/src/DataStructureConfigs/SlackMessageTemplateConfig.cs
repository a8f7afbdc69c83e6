/*
 * Maps Slack message templates, each linked to one rule by RuleId, and caps the sizes of the
 * channel and message text.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;
public class SlackMessageTemplateConfig : IEntityTypeConfiguration<SlackMessageTemplate>
{
    public void Configure(EntityTypeBuilder<SlackMessageTemplate> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.SlackMessageTemplates");

        builder.HasIndex(e => e.RuleId, "IX_RuleId");
        // Channel is sized to 80 characters and Message to 250; the database rejects longer values
        // when they are saved.
        builder.Property(e => e.Channel).HasMaxLength(80);
        builder.Property(e => e.Message).HasMaxLength(250);

        // No inverse collection is set on Rule, so templates are reached only from their own side.
        builder.HasOne(d => d.Rule).WithMany().HasForeignKey(d => d.RuleId).HasConstraintName("FK_dbo.SlackMessageTemplates_dbo.Rules_RuleId");
    }
}
