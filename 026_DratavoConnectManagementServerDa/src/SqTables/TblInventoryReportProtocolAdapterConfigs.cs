/*
 * Maps the dbo.InventoryReportProtocolAdapterConfigs table for SqExpress queries. Each row links
 * one inventory report to one protocol adapter and carries an optional Range text. The
 * parameterless constructor uses an automatic alias, and the alias overload lets the same table
 * appear more than once in a single query.
 */
using System;
using System.Data.Common;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblInventoryReportProtocolAdapterConfigs : TableBase
    {
        public TblInventoryReportProtocolAdapterConfigs()
            : this(Alias.Auto)
        {
        }

        public TblInventoryReportProtocolAdapterConfigs(Alias alias)
            : base(@"dbo", @"InventoryReportProtocolAdapterConfigs", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            InventoryReportId = CreateInt32Column("InventoryReportId", ColumnMeta.ForeignKey<TblInventoryReports>(t => t.Id));
            ProtocolAdapterId = CreateInt32Column("ProtocolAdapterId", ColumnMeta.ForeignKey<TblProtocolAdapters>(t => t.Id));
            // No length is given, so this Unicode column has no size limit, and it accepts null.
            Range = CreateNullableStringColumn("Range", null, true);

            AddIndex(InventoryReportId);
            AddIndex(ProtocolAdapterId);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn InventoryReportId { get; }

        public Int32TableColumn ProtocolAdapterId { get; }

        public NullableStringTableColumn Range { get; }
    }
}
