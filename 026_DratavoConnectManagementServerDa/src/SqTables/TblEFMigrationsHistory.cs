/*
 * Maps the __EFMigrationsHistory table that Entity Framework Core uses to record applied
 * migrations, so SqExpress code can query it.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblEFMigrationsHistory : TableBase
    {
        public TblEFMigrationsHistory() : this(Alias.Auto)
        {
        }

        public TblEFMigrationsHistory(Alias alias) : base("dbo", "__EFMigrationsHistory", alias)
        {
            // MigrationId is a 150-character Unicode primary key, so each migration id appears
            // once.
            MigrationId = CreateStringColumn(nameof(MigrationId), 150, true, false, ColumnMeta.PrimaryKey());
            ProductVersion = CreateStringColumn(nameof(ProductVersion), 32, true);
        }

        public StringTableColumn MigrationId { get; }
        public StringTableColumn ProductVersion { get; }
    }
}
