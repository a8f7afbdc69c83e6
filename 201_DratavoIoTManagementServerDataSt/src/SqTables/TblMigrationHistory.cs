/*
 * Maps the dbo.__MigrationHistory table, with one row per migration id and context key pair. Each
 * row also carries a binary Model value and a required product version of up to 32 characters.
 */
using System.Data.Common;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables
{
    public class TblMigrationHistory : TableBase
    {
        public TblMigrationHistory()
            : this(Alias.Auto)
        {
        }

        public TblMigrationHistory(Alias alias)
            : base(@"dbo", @"__MigrationHistory", alias)
        {
            // MigrationId and ContextKey both carry PrimaryKey metadata, so together they form a
            // composite key. The same MigrationId may repeat under different ContextKey values,
            // but the same pair of values may not.
            MigrationId = CreateStringColumn("MigrationId", 150, true, false, ColumnMeta.PrimaryKey());
            ContextKey = CreateStringColumn("ContextKey", 300, true, false, ColumnMeta.PrimaryKey());
            Model = CreateByteArrayColumn("Model");
            ProductVersion = CreateStringColumn("ProductVersion", 32, true);
        }

        public StringTableColumn MigrationId { get; }

        public StringTableColumn ContextKey { get; }

        public ByteArrayTableColumn Model { get; }

        public StringTableColumn ProductVersion { get; }
    }
}
