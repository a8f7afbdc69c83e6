/*
 * Turns each UpdateStateDto into a row for an eight-column table of activity state: id, index,
 * start and end time, progress, result, description and result code. TableColumnsMap supplies the
 * names and types, and BuildRow fills one row by position. The table name and the three query
 * texts are all empty strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public class UpdateStateTableDescriptor : TableDescriptorBase<UpdateStateDto>
    {
        private static readonly Dictionary<string, Type> tableColumnsMap = new()
        {
            { "ActivityId", typeof(Guid) },
            { "Index", typeof(int) },
            { "StartTime", typeof(DateTimeOffset) },
            { "EndTime", typeof(DateTimeOffset) },
            { "ProgressState", typeof(short) },
            { "ResultState", typeof(short) },
            { "ResultStateDescription", typeof(string) },
            { "ResultCode", typeof(short) }
        };

        public override string UpdateQuery => string.Empty;

        public override string ResetOnStartupQuery => string.Empty;

        public override string UpdateCountersQuery => string.Empty;

        public override string TableName => string.Empty;

        protected override DataRow BuildRow(DataTable table, UpdateStateDto item)
        {
            DataRow newRow = table.NewRow();
            // Positions 0 to 7 follow the order of tableColumnsMap, so the table passed in must
            // have its columns in that order; nullable fields without a value become DBNull.Value.
            newRow[0] = item.ActivityId;
            newRow[1] = item.Index.HasValue ? item.Index : DBNull.Value;
            newRow[2] = item.StartTime.HasValue ? item.StartTime : DBNull.Value;
            newRow[3] = item.EndTime.HasValue ? item.EndTime : DBNull.Value;
            newRow[4] = item.ProgressState.HasValue ? item.ProgressState.Value : DBNull.Value;
            newRow[5] = item.ResultState.HasValue ? item.ResultState.Value : DBNull.Value;
            // Null stays DBNull; longer text keeps its first MaxStringColumnLength characters, so
            // with a limit of 10 a 15-character description keeps 10. An empty string stays empty.
            newRow[6] = item.ResultStateDescription != null
                ? (item.ResultStateDescription.Length > MaxStringColumnLength
                    ? item.ResultStateDescription[..MaxStringColumnLength]
                    : item.ResultStateDescription)
                : DBNull.Value;
            newRow[7] = item.ResultCode.HasValue ? item.ResultCode.Value : DBNull.Value;
            return newRow;
        }

        protected override Dictionary<string, Type> TableColumnsMap => tableColumnsMap;
    }
}
