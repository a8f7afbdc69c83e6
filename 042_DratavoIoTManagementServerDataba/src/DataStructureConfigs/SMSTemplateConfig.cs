/*
 * Maps SMS templates to the SMSTemplates table through EF Core, with dbo-style key, index and
 * foreign-key names to the rule, a required recipients string and an unmapped Recipients property.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SMSTemplateConfig : IEntityTypeConfiguration<SMSTemplate>
    {
        public void Configure(EntityTypeBuilder<SMSTemplate> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.SMSTemplates");
            builder.ToTable("SMSTemplates");

            builder.HasIndex(e => e.RuleId, "IX_RuleId");

            builder.Property(e => e.RecipientsString).IsRequired();

            builder.HasOne(d => d.Rule).WithMany()
                .HasForeignKey(d => d.RuleId)
                .HasConstraintName("FK_dbo.SMSTemplates_dbo.Rules_RuleId");

            // Recipients gets no column, so EF Core neither saves nor loads it; only
            // RecipientsString reaches the database.
            builder.Ignore(e => e.Recipients);
        }
    }
}
