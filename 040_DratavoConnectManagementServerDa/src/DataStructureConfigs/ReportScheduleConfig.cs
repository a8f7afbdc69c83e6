/*
 * Maps the report schedule entity onto the ReportSchedules table, with a column limit, database
 * defaults and a link to a Slack message template. Recipients are kept in one required text
 * column, while EmailRecipients is left out of the table.
 */
namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;
    using Dratavo.Connect.ManagementServer.DataStructures.ScheduleEntities;


    /// <summary>Represents the entity configuration for <see cref="ReportSchedule"/>.</summary>
    public class ReportScheduleConfig : IEntityTypeConfiguration<ReportSchedule>
    {
        /// <summary>Configures the entity type for <see cref="ReportSchedule"/>.</summary>
        /// <param name="builder">The builder being used to configure the entity type for <see cref="ReportSchedule"/>.</param>
        public void Configure(EntityTypeBuilder<ReportSchedule> builder)
        {
            builder.ToTable("ReportSchedules");

            builder.HasKey(e => e.Id).HasName("PK_dbo.ReportSchedules");

            builder.HasIndex(e => e.SlackMessageTemplateId, "IX_SlackMessageTemplateId");

            builder.Property(e => e.RecipientsString).IsRequired();

            builder.Property(e => e.TimeZoneId)
                .HasMaxLength(50);

            // EF Core treats a property with a SQL default as generated on insert. When DayOfWeek,
            // DayOfMonth, ExportCsv or ExportPdf still holds its CLR default at insert, the column
            // is left out of the insert and the database writes 0.
            builder.Property(e => e.DayOfWeek)
                .HasDefaultValueSql("((0))");

            builder.Property(e => e.DayOfMonth)
                .HasDefaultValueSql("((0))");

            builder.Property(e => e.ExportCsv)
                .HasDefaultValueSql("((0))");

            builder.Property(e => e.ExportPdf)
                .HasDefaultValueSql("((0))");

            builder.HasOne(d => d.SlackMessageTemplate)
                .WithMany()
                .HasForeignKey(d => d.SlackMessageTemplateId)
                .HasConstraintName("FK_dbo.ReportSchedules_dbo.SlackMessageTemplates_SlackMessageTemplateId");

            // Ignored, so EmailRecipients has no column and is neither saved nor filled in by
            // queries.
            builder.Ignore(e => e.EmailRecipients);
        }
    }
}
