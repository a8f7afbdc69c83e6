/*
 * Maps the dbo.InventoryReportWarnings table, in which each row belongs to one inventory report
 * and may name a protocol adapter and an error code. Each of the two foreign key columns gets its
 * own index.
 */
using System.Data.Common;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblInventoryReportWarnings : TableBase
    {
        public TblInventoryReportWarnings()
            : this(Alias.Auto)
        {
        }

        public TblInventoryReportWarnings(Alias alias)
            : base(@"dbo", @"InventoryReportWarnings", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            InventoryReportId = CreateInt32Column("InventoryReportId", ColumnMeta.ForeignKey<TblInventoryReports>(t => t.Id));
            // Nullable foreign key: a warning can exist with no adapter, but a non-null value must
            // match an existing adapter Id.
            ProtocolAdapterId = CreateNullableInt32Column("ProtocolAdapterId", ColumnMeta.ForeignKey<TblProtocolAdapters>(t => t.Id));
            ErrorCode = CreateNullableInt32Column("ErrorCode");

            AddIndex(InventoryReportId);
            AddIndex(ProtocolAdapterId);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn InventoryReportId { get; }

        public NullableInt32TableColumn ProtocolAdapterId { get; }

        public NullableInt32TableColumn ErrorCode { get; }
    }
}
