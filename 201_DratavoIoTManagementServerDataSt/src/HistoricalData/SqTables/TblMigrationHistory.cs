/*
 * SqExpress table definition for dbo._MigrationHistory, one row per migration file name of up to
 * 1000 characters, with a timestamp.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.HistoricalData.SqTables
{
    public class TblMigrationHistory : TableBase
    {
        public TblMigrationHistory() : this(Alias.Auto)
        { }

        public TblMigrationHistory(Alias alias) : base("dbo", "_MigrationHistory", alias)
        {
            // MigrationId is an identity key, so the database assigns it on insert.
            MigrationId = CreateInt32Column("MigrationId", ColumnMeta.PrimaryKey().Identity());
            Filename = CreateStringColumn("Filename", 1000, true);
            TimeStamp = CreateDateTimeOffsetColumn("TimeStamp");
        }

        public Int32TableColumn MigrationId { get; }
        public StringTableColumn Filename { get; }
        public DateTimeOffsetTableColumn TimeStamp { get; }
    }
}
