/*
 * Maps ReportSchedule to the ReportSchedules table. Recipients text is mandatory, the time zone id
 * is capped at 50 characters, and the schedule-day and export flags default to 0 in SQL. A Slack
 * message template is linked through an indexed foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.ScheduleEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class ReportScheduleConfig : IEntityTypeConfiguration<ReportSchedule>
    {
        public void Configure(EntityTypeBuilder<ReportSchedule> builder)
        {
            builder.ToTable("ReportSchedules");

            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.ReportSchedules");

            builder.HasIndex(e => e.SlackMessageTemplateId, "IX_SlackMessageTemplateId");

            // IsRequired makes the column NOT NULL, so saving a schedule whose RecipientsString is
            // null fails.
            builder.Property(e => e.RecipientsString).IsRequired();

            builder.Property(e => e.TimeZoneId).HasMaxLength(50);

            // These zero defaults for the day and export columns apply only when an insert leaves
            // the column out.
            builder.Property(e => e.DayOfWeek).HasDefaultValueSql("((0))");

            builder.Property(e => e.DayOfMonth).HasDefaultValueSql("((0))");

            builder.Property(e => e.ExportCsv).HasDefaultValueSql("((0))");

            builder.Property(e => e.ExportPdf).HasDefaultValueSql("((0))");

            builder.HasOne(d => d.SlackMessageTemplate)
                .WithMany()
                .HasForeignKey(d => d.SlackMessageTemplateId)
                .HasConstraintName("FK_dbo.ReportSchedules_dbo.SlackMessageTemplates_SlackMessageTemplateId");

            // Only RecipientsString is stored, since EmailRecipients has no column.
            builder.Ignore(e => e.EmailRecipients);
        }
    }
}
