/*
 * Maps the dbo.InventoryReports table: an identity key, an optional name of up to 250 Unicode
 * characters, and nullable timestamps for the previous search run, the latest search run and the
 * last update. Every column except Id gets its own single-column index, so a query that filters or
 * sorts on the name or on any one timestamp can use an index.
 */
using System.Data.Common;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblInventoryReports : TableBase
    {
        public TblInventoryReports()
            : this(Alias.Auto)
        {
        }

        public TblInventoryReports(Alias alias)
            : base(@"dbo", @"InventoryReports", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            Name = CreateNullableStringColumn("Name", 250, true);
            // The start and finish of each run are separate nullable columns. Nothing here ties a
            // start to its finish, so a row that has a start but no finish is accepted.
            PreviousSearchStartedAt = CreateNullableDateTimeOffsetColumn("PreviousSearchStartedAt");
            PreviousSearchFinishedAt = CreateNullableDateTimeOffsetColumn("PreviousSearchFinishedAt");
            LastSearchStartedAt = CreateNullableDateTimeOffsetColumn("LastSearchStartedAt");
            LastSearchFinishedAt = CreateNullableDateTimeOffsetColumn("LastSearchFinishedAt");
            LastUpdatedTime = CreateNullableDateTimeOffsetColumn("LastUpdatedTime");

            AddIndex(LastSearchFinishedAt);
            AddIndex(LastSearchStartedAt);
            AddIndex(LastUpdatedTime);
            AddIndex(Name);
            AddIndex(PreviousSearchFinishedAt);
            AddIndex(PreviousSearchStartedAt);
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn Name { get; }

        public NullableDateTimeOffsetTableColumn PreviousSearchStartedAt { get; }

        public NullableDateTimeOffsetTableColumn PreviousSearchFinishedAt { get; }

        public NullableDateTimeOffsetTableColumn LastSearchStartedAt { get; }

        public NullableDateTimeOffsetTableColumn LastSearchFinishedAt { get; }

        public NullableDateTimeOffsetTableColumn LastUpdatedTime { get; }
    }
}
