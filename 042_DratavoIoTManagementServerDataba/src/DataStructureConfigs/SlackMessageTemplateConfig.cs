/*
 * Maps Slack message templates with a named key, an index on RuleId, length limits on the channel
 * and message text, and a named foreign key to the rule, which has no collection navigation back
 * to them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SlackMessageTemplateConfig : IEntityTypeConfiguration<SlackMessageTemplate>
    {
        public void Configure(EntityTypeBuilder<SlackMessageTemplate> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.SlackMessageTemplates");

            builder.HasIndex(e => e.RuleId, "IX_RuleId");

            builder.Property(e => e.Channel).HasMaxLength(80);
            builder.Property(e => e.Message).HasMaxLength(250);            

            builder.HasOne(d => d.Rule).WithMany()
                .HasForeignKey(d => d.RuleId)
                .HasConstraintName("FK_dbo.SlackMessageTemplates_dbo.Rules_RuleId");
        }
    }
}
