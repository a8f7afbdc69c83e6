/*
 * Turns audit log event views into string rows for a five-column report of date, user id, user
 * name, source and description. The constructor sets the headers with starting widths, and SetData
 * fills Data while widening the three string columns through the base class helpers.
 */
using System.Collections.Generic;

using Dratavo.Connect.ManagementServer.WebEntities.AuditLogging;

namespace Dratavo.Connect.ManagementServer.Services.DocGeneration
{
    public class ReportBuilderAuditLoggingEventView : ReportBuilderBase
    {
        public ReportBuilderAuditLoggingEventView()
        {
            Headers = new[]
            {
                new Common.ReportHeader("Date", new Common.ReportColumnTypeData(Common.ReportColumnType.DateTime)),
                new Common.ReportHeader("UserId", new Common.ReportColumnTypeData(Common.ReportColumnType.Numeric)),
                new Common.ReportHeader("UserName", new Common.ReportColumnTypeData(Common.ReportColumnType.String, 8)),
                new Common.ReportHeader("Source", new Common.ReportColumnTypeData(Common.ReportColumnType.String, 8)),
                new Common.ReportHeader("Description", new Common.ReportColumnTypeData(Common.ReportColumnType.String, 12))
            };
        }

        public void SetData(IEnumerable<AuditLogEventView> collection, int? utcOffset)
        {
            // Must run before the conversions below, because ConvertToString shifts the timestamp
            // to this offset.
            SetTimeOffset(utcOffset);
            var rows = new List<string[]>();
            foreach (var row in collection)
            {
                var csvRow = new string[Headers.Length];

                csvRow[0] = ConvertToString(row.Timestamp);
                csvRow[1] = ConvertToString(row.UserId);
                csvRow[2] = row.UserName;
                // Only the string columns are widened. With a starting width of 8, an 11-character
                // user name raises the width to 11, and a shorter name leaves it at 8. Headers
                // keep these widths across later SetData calls on the same instance.
                AdjustColumnTypeSize(2, csvRow[2]);
                csvRow[3] = ConvertToString(row.Source);
                AdjustColumnTypeSize(3, csvRow[3]);
                csvRow[4] = row.Description;
                AdjustColumnTypeSize(4, csvRow[4]);
                rows.Add(csvRow);
            }

            // Replaces any earlier rows instead of appending to them.
            Data = rows;
        }
    }
}
