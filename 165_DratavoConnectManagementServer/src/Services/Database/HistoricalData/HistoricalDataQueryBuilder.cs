/*
 * Builds T-SQL text that pages through device state history rows and returns every stored property
 * value for each row on the page. BuildQueryPropertyIds only renders lookups from sort property
 * names to property row ids, while BuildQuery receives numeric property ids and paging settings
 * and emits one script. That script creates a temp table, fills it with one filtered and sorted
 * page of history rows, selects all values for those rows in page order, drops the table and can
 * append a total count. Sorting on a top-level history column uses the temp table without a value
 * column, and sorting on any other property uses the one that also stores a computed sort string.
 */
using System.Collections.Generic;
using System.Text;
using SqExpress;
using SqExpress.SqlExport;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using Dratavo.Connect.ManagementServer.DataStructures.HistoricalData.SqTables;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;
using ExprOrderByItem = SqExpress.Syntax.Select.ExprOrderByItem;

namespace Dratavo.Connect.ManagementServer.Services.Database.HistoricalData
{
    internal static class HistoricalDataQueryBuilder
    {
        /// <summary>
        /// Lowercased sort ids that map straight to history columns; any other id, including "id",
        /// counts as a property held in the values table.
        /// </summary>
        private static List<string> TopLevelProperties = new List<string>() { "_id", "timestamp", "devicetypeid" };

        /// <summary>
        /// Returns one SELECT per sort field, in the same order, each finding the property row id
        /// whose Name equals the lowercased PropertyId. The result is null when SortByField is null
        /// or every field is top-level, but once one field is not, the array also holds lookups for
        /// the top-level ones, so "timestamp" plus "SpaceLeft" gives two queries.
        /// </summary>
        public static string[] BuildQueryPropertyIds(HistoricalDataQueryView queryView)
        {
            List<string> queriesList = new List<string>();
            bool hasExtProperty = false;

            if (queryView.SortByField == null)
            {
                return null;
            }

            foreach (var sortByProperty in queryView.SortByField)
            {
                if (!TopLevelProperties.Contains(sortByProperty.PropertyId.ToLower()))
                {
                    hasExtProperty = true;
                }

                var tblProperty = new TblDeviceStateHistoryProperties();

                // Only the lowercased name is compared, so the lookup finds a property only when
                // its stored Name matches that lowercase text under the database collation.
                var query = SqQueryBuilder.Select(tblProperty.Id).From(tblProperty).Where(tblProperty.Name == sortByProperty.PropertyId.ToLower()).Done();

                var sql = TSqlExporter.Default.ToSql(query);

                queriesList.Add(sql);
            }

            return hasExtProperty ? queriesList.ToArray() : null;
        }

        /// <summary>
        /// Only the first sort field decides the order; later fields are not read here. skip and
        /// take go into OFFSET/FETCH, so skip 20 and take 10 pick history rows 21 to 30 of the
        /// filtered order, each then expanded to one output row per stored value.
        /// </summary>
        public static string BuildQuery(HistoricalDataQueryView queryView, int? propertyId, int? extPropertyId, int skip, int take, bool getTotalRowCount)
        {
            bool hasExtProperty = false;
            // A null PropertyId on the first sort field throws here, before the null checks in the
            // else branch are reached.
            if (queryView.SortByField != null && queryView.SortByField.Count > 0 && !TopLevelProperties.Contains(queryView.SortByField[0].PropertyId.ToLower()))
            {
                hasExtProperty = true;
            }

            var tblHistory = new TblDeviceStateHistory();
            var tblProperties = new TblDeviceStateHistoryProperties();
            var tblValues = new TblDeviceStateHistoryValues();
            TblTempAllowedDevices blTempDes = new TblTempAllowedDevices();

            StringBuilder sql = new StringBuilder();

            ExprBoolean whereClause = null;
            if (queryView.OptionalFilterQuery != null)
            {
                // The time range is added only when both StartTime and EndTime are set, with both
                // bounds inclusive; either bound alone adds no condition.
                if (queryView.OptionalFilterQuery.StartTime != null)
                {
                    if (queryView.OptionalFilterQuery.EndTime != null)
                    {
                        whereClause &= tblHistory.TimeStamp >= queryView.OptionalFilterQuery.StartTime;
                        whereClause &= tblHistory.TimeStamp <= queryView.OptionalFilterQuery.EndTime;
                    }
                }
            }

            if (queryView?.DeviceTypeIds?.Count > 0)
            {
                whereClause &= SqQueryBuilderExtensions.In(tblHistory.DeviceTypeId, queryView.DeviceTypeIds);
            }

            // Every variant of the script limits device ids to the allowedDeviceIds table, which
            // this class neither creates nor fills, so it must already exist on the connection
            // when the script runs.
            whereClause &= SqQueryBuilderExtensions.In(tblHistory.DeviceId, SqQueryBuilder.Select(blTempDes.Id).From(blTempDes));

            ExprBoolean whereClauseVal = null;
            var indexNames = queryView.IncludedNoIndexPropertyIds;
            if (indexNames != null && indexNames.Count > 0)
            {
                // this is required because no index properties cannot block required entity for
                // indexed fields e.g. SpaceLeft when no SpaceLeftInBytes index exists
               whereClauseVal = SqQueryBuilder.Exists(SqQueryBuilder.Select(tblProperties.Id).From(tblProperties)
                   .InnerJoin(tblValues, tblValues.PropertyId == tblProperties.Id)
                   .Where((tblHistory.Id == tblValues.HistoryId) & (SqQueryBuilder.IsNull(tblProperties.Id) | SqQueryBuilderExtensions.In(tblProperties.Name, queryView.IncludedNoIndexPropertyIds))));
            }            
                      

            // Reached when the first sort field is not a top-level column, so the page must be
            // ordered by a value from the values table.
            if (hasExtProperty)
            {
                List<ExprOrderByItem> selectOrderByTemp = new List<ExprOrderByItem>();
                if (queryView.SortByField[0].IsSortAscending)
                {
                    selectOrderByTemp.Add(SqQueryBuilder.Asc("sortvalue"));
                }
                else
                {
                    selectOrderByTemp.Add(SqQueryBuilder.Desc("sortvalue"));
                }

                var tblTempRecordsWithValue = new TblTempRecordsWithValue();

                // A scalar subquery per history row that reads the propertyId value for that row
                // through Selection; a row with no such value gets a NULL sort value. The result
                // is text, so numbers sort as strings, for example "10" before "9".
                var sortValue = SqQueryBuilder.ValueQuery(SqQueryBuilder.Select(Selection(tblValues, propertyId, extPropertyId)).From(tblValues)
                    .Where((tblValues.HistoryId == tblHistory.Id) & (tblValues.PropertyId == propertyId)));

                // The ORDER BY with OFFSET/FETCH picks the page, and the identity Sorter column
                // records the order in which the page rows are inserted, which the later select
                // relies on.
                var insertStatement = SqQueryBuilder.InsertInto(tblTempRecordsWithValue, tblTempRecordsWithValue.Id, tblTempRecordsWithValue.DeviceId, tblTempRecordsWithValue.TimeStamp, tblTempRecordsWithValue.DeviceTypeId, tblTempRecordsWithValue.Value)
                    .From(SqQueryBuilder.Select(tblHistory.Id,tblHistory.DeviceId,tblHistory.TimeStamp,tblHistory.DeviceTypeId, sortValue.As("sortvalue")).From(tblHistory).Where(whereClause & whereClauseVal)
                        .OrderBy(selectOrderByTemp)// ascending or descending order
                        .OffsetFetch(skip, take));
                                    
                var sql3 = TSqlExporter.Default.ToSql(insertStatement);

                // Left joins keep a page row that has no values, giving it one output row with
                // null Name and Value; ordering only by Sorter keeps page order but leaves the
                // value rows of one record in no set order.
                var query = SqQueryBuilder.Select(tblTempRecordsWithValue.Id, tblTempRecordsWithValue.DeviceId, tblTempRecordsWithValue.TimeStamp, tblTempRecordsWithValue.DeviceTypeId, tblProperties.Name, tblValues.Value)
                    .From(tblTempRecordsWithValue)
                    .LeftJoin(tblValues, tblValues.HistoryId == tblTempRecordsWithValue.Id)
                    .LeftJoin(tblProperties, tblProperties.Id == tblValues.PropertyId)
                    .OrderBy(tblTempRecordsWithValue.Sorter)
                    .Done();                

                var sql1 = TSqlExporter.Default.ToSql(query);
                // The temp table must be created before the insert and dropped after the select,
                // so these parts are appended in this order with semicolons between statements.
                sql.Append(TSqlExporter.Default.ToSql(tblTempRecordsWithValue.Script.Create()));
                sql.Append(sql3);
                sql.Append(";");
                sql.Append(sql1);
                sql.Append(";");
                sql.Append(TSqlExporter.Default.ToSql(tblTempRecordsWithValue.Script.Drop()));
                sql.Append(";");
            }
            else
            {
                // Without a usable sort field the page is ordered by history Id ascending.
                List<ExprOrderByItem> selectOrderBy = new List<ExprOrderByItem>();
                string sortTopProperty = "id";
                bool sortOrder = true;
                
                if (queryView?.SortByField?.Count > 0 && queryView.SortByField[0]?.PropertyId?.ToLower() != null)
                {
                    sortTopProperty = queryView.SortByField[0].PropertyId.ToLower();
                    sortOrder = queryView.SortByField[0].IsSortAscending;
                }

                // Only "_id", "timestamp", "devicetypeid" or the default "id" can reach this
                // switch, so selectOrderBy always gets exactly one item, which the OFFSET/FETCH
                // below needs.
                switch (sortTopProperty)
                {
                    case "_id":
                    case "id":
                        if (sortOrder)
                            selectOrderBy.Add(SqQueryBuilder.Asc(tblHistory.Id));
                        else
                            selectOrderBy.Add(SqQueryBuilder.Desc(tblHistory.Id));
                        break;
                    case "timestamp":
                        if (sortOrder)
                            selectOrderBy.Add(SqQueryBuilder.Asc(tblHistory.TimeStamp));
                        else
                            selectOrderBy.Add(SqQueryBuilder.Desc(tblHistory.TimeStamp));
                        break;
                    case "devicetypeid":
                        if (sortOrder)
                            selectOrderBy.Add(SqQueryBuilder.Asc(tblHistory.DeviceTypeId));
                        else
                            selectOrderBy.Add(SqQueryBuilder.Desc(tblHistory.DeviceTypeId));
                        break;
                }

                var tblTempRecordsWithOutValue = new TblTempRecordsWithOutValue();
                
                // Same page selection as the other branch, but the history columns alone give the
                // order, so no sort value is stored.
                var insertStatement = SqQueryBuilder.InsertInto(tblTempRecordsWithOutValue, tblTempRecordsWithOutValue.Id, tblTempRecordsWithOutValue.DeviceId, tblTempRecordsWithOutValue.TimeStamp, tblTempRecordsWithOutValue.DeviceTypeId)
                    .From(SqQueryBuilder.Select(tblHistory.Id, tblHistory.DeviceId, tblHistory.TimeStamp, tblHistory.DeviceTypeId).From(tblHistory).Where(whereClause & whereClauseVal)
                        .OrderBy(selectOrderBy)// ascending or descending order
                        .OffsetFetch(skip, take));                

                var sql3 = TSqlExporter.Default.ToSql(insertStatement);
                                
                // Left joins and Sorter ordering work as in the other branch: one row per stored
                // value, page order kept, rows without values kept once.
                var query = SqQueryBuilder.Select(tblTempRecordsWithOutValue.Id,
                        tblTempRecordsWithOutValue.DeviceId,
                        tblTempRecordsWithOutValue.TimeStamp,
                        tblTempRecordsWithOutValue.DeviceTypeId,
                        tblProperties.Name,
                        tblValues.Value)
                    .From(tblTempRecordsWithOutValue)
                    .LeftJoin(tblValues, tblValues.HistoryId == tblTempRecordsWithOutValue.Id)
                    .LeftJoin(tblProperties, tblProperties.Id == tblValues.PropertyId)
                    .OrderBy(tblTempRecordsWithOutValue.Sorter)
                    .Done();

                var sql2 = TSqlExporter.Default.ToSql(query);
                sql.Append(TSqlExporter.Default.ToSql(tblTempRecordsWithOutValue.Script.Create()));
                sql.Append(sql3);
                sql.Append(";");
                sql.Append(sql2);
                sql.Append(";");
                sql.Append(TSqlExporter.Default.ToSql(tblTempRecordsWithOutValue.Script.Drop()));
                sql.Append(";");
            }

            if (getTotalRowCount)
            {
                // The count reuses the same filters without paging, so it gives the total number
                // of matching history rows, not output rows; it is appended after the DROP and
                // becomes the last result set.
                var query = SqQueryBuilder.Select(SqQueryBuilder.CountOne().As("count")).From(tblHistory).Where(whereClause & whereClauseVal).Done();
                var sql4 = TSqlExporter.Default.ToSql(query);
                sql.Append(sql4);
            }
            return sql.ToString();
        }

        /// <summary>
        /// Builds the sort value from the values row. With extPropId set, the result is the
        /// extPropId value, "_", then this row's value, so rows sort by the second property first.
        /// Otherwise it is the value. Either way only the first 256 characters are kept, which
        /// matches the 256-character Value column.
        /// </summary>
        internal static ExprValue Selection(TblDeviceStateHistoryValues tblValues, int? propId, int? extPropId)
        {
            if (extPropId != null)
            {
                
                var tblValue = new TblDeviceStateHistoryValues();
                // With extPropId the text is the second property's value, "_", then this row's
                // value, e.g. "A" and "10" give "A_10", before LEFT cuts it to 256 characters.
                return SqQueryBuilder.ScalarFunctionSys("LEFT", SqQueryBuilder.ValueQuery(SqQueryBuilder.Select(tblValue.Value).From(tblValue).Where((tblValue.HistoryId == tblValues.HistoryId) & (tblValue.PropertyId == extPropId))) + "_" + tblValues.Value, 256);
            }
            return SqQueryBuilder.ScalarFunctionSys("LEFT", tblValues.Value, 256);
        }

        /// <summary>
        /// Temp table for one page when sorting by a stored property; it keeps the computed sort
        /// text next to the history columns.
        /// </summary>
        private class TblTempRecordsWithValue : TempTableBase
        {
            
            public readonly Int32TableColumn Id;
            public readonly Int32TableColumn DeviceId;
            public readonly Int32TableColumn DeviceTypeId;
            public readonly DateTimeOffsetTableColumn TimeStamp;
            public readonly NullableStringTableColumn Value;
            public readonly Int32TableColumn Sorter;

            /// <summary>
            /// A fresh GUID suffix gives every instance its own table name, so two builds never
            /// share a temp table name.
            /// </summary>
            public TblTempRecordsWithValue() : base("records" + System.Guid.NewGuid().ToString("N"))
            {                
                this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey());
                this.DeviceId = this.CreateInt32Column("DeviceId");
                this.DeviceTypeId = this.CreateInt32Column("DeviceTypeId");
                this.TimeStamp = this.CreateDateTimeOffsetColumn("TimeStamp");
                this.Value = this.CreateNullableStringColumn("Value", 256, false, false);
                this.Sorter = this.CreateInt32Column("Sorter", ColumnMeta.Identity()); // it add a sort column to maintain the order by id or timestamp returned from insert statement
            }
        }
        /// <summary>
        /// Temp table for one page when sorting by a top-level history column; it holds only the
        /// history columns and the insert order.
        /// </summary>
        private class TblTempRecordsWithOutValue : TempTableBase
        {

            public readonly Int32TableColumn Id;
            public readonly Int32TableColumn DeviceId;
            public readonly Int32TableColumn DeviceTypeId;
            public readonly DateTimeOffsetTableColumn TimeStamp;
            public readonly Int32TableColumn Sorter;

            public TblTempRecordsWithOutValue() : base("records" + System.Guid.NewGuid().ToString("N"))
            {
                this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey());
                this.DeviceId = this.CreateInt32Column("DeviceId");
                this.DeviceTypeId = this.CreateInt32Column("DeviceTypeId");
                this.TimeStamp = this.CreateDateTimeOffsetColumn("TimeStamp");
                this.Sorter = this.CreateInt32Column("Sorter", ColumnMeta.Identity()); // it add a sort column to maintain the order by id or timestamp returned from insert statement
            }
        }
        /// <summary>
        /// Names a table with a fixed name that holds the device ids the history rows are limited
        /// to; the script only reads it.
        /// </summary>
        private class TblTempAllowedDevices : TempTableBase
        {

            public readonly Int32TableColumn Id;

            public TblTempAllowedDevices() : base("allowedDeviceIds")
            {
                this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            }
        }

    }
}
