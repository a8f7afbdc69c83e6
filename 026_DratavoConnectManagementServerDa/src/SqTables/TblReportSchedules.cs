/*
 * Maps dbo.ReportSchedules for SqExpress. Each row holds a report id, a start time, recurrence
 * integers, email text and recipients, and CSV and PDF export flags. It also holds a time-zone id
 * of up to 50 characters and an optional Slack message template. Only the template column is a
 * declared foreign key, and it is the only indexed column besides the key.
 */
using System;
using System.CodeDom.Compiler;
using SqExpress;
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblReportSchedules : SqExpress.TableBase
    {
        public TblReportSchedules()
            : this(SqExpress.Alias.Auto)
        {
        }

        public TblReportSchedules(SqExpress.Alias @alias)
            : base("dbo", "ReportSchedules", @alias)
        {
            Id = base.CreateInt32Column("Id", SqExpress.ColumnMeta.PrimaryKey().Identity());
            // Plain integer with no foreign-key declaration, so the schema does not check it
            // against any other table.
            ReportId = base.CreateInt32Column("ReportId");
            StartDate = base.CreateDateTimeOffsetColumn("StartDate");
            // ReportScheduleOccurence, OccurenceFrequency and RelativeDay are required integers
            // with no default, so each insert must set them; DayOfWeek and DayOfMonth below become
            // 0 instead.
            ReportScheduleOccurence = base.CreateInt32Column("ReportScheduleOccurence");
            OccurenceFrequency = base.CreateInt32Column("OccurenceFrequency");
            RelativeDay = base.CreateInt32Column("RelativeDay");
            EmailSubject = base.CreateNullableStringColumn("EmailSubject");
            EmailBody = base.CreateNullableStringColumn("EmailBody");
            // The only non-nullable text column in this table, so every insert must supply a
            // value.
            RecipientsString = base.CreateStringColumn("RecipientsString");
            DayOfWeek = base.CreateInt32Column("DayOfWeek", SqExpress.ColumnMeta.DefaultValue(0));
            DayOfMonth = base.CreateInt32Column("DayOfMonth", SqExpress.ColumnMeta.DefaultValue(0));
            // Both export flags become false when an insert leaves them out.
            ExportCsv = base.CreateBooleanColumn("ExportCsv", SqExpress.ColumnMeta.DefaultValue(false));
            ExportPdf = base.CreateBooleanColumn("ExportPdf", SqExpress.ColumnMeta.DefaultValue(false));
            // Limited to 50 characters and nullable, so a schedule can be stored with no zone id.
            TimeZoneId = base.CreateNullableStringColumn("TimeZoneId", 50);
            // Optional foreign key to TblSlackMessageTemplates.Id, indexed below; null leaves the
            // schedule without a template.
            SlackMessageTemplateId = base.CreateNullableInt32Column("SlackMessageTemplateId", SqExpress.ColumnMeta.ForeignKey<TblSlackMessageTemplates>(t => t.Id));
            base.AddIndex(SlackMessageTemplateId);
        }

        public SqExpress.Int32TableColumn Id { get; }
        public SqExpress.Int32TableColumn ReportId { get; }
        public SqExpress.DateTimeOffsetTableColumn StartDate { get; }
        public SqExpress.Int32TableColumn ReportScheduleOccurence { get; }
        public SqExpress.Int32TableColumn OccurenceFrequency { get; }
        public SqExpress.Int32TableColumn RelativeDay { get; }
        public SqExpress.NullableStringTableColumn EmailSubject { get; }
        public SqExpress.NullableStringTableColumn EmailBody { get; }
        public SqExpress.StringTableColumn RecipientsString { get; }
        public SqExpress.Int32TableColumn DayOfWeek { get; }
        public SqExpress.Int32TableColumn DayOfMonth { get; }
        public SqExpress.BooleanTableColumn ExportCsv { get; }
        public SqExpress.BooleanTableColumn ExportPdf { get; }
        public SqExpress.NullableStringTableColumn TimeZoneId { get; }
        public SqExpress.NullableInt32TableColumn SlackMessageTemplateId { get; }
    }
}
