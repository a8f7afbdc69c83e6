/*
 * Describes dbo._MigrationHistory, with an identity primary key, a required Filename of up to 1000
 * characters and a required TimeStamp. The default constructor uses Alias.Auto.
 */
using SqExpress;

namespace Dratavo.Connect.LoggingService.Database.Ado.SqTables
{	public class TblMigrationHistory : TableBase
	{
		public TblMigrationHistory() 
			:this(Alias.Auto)
		{
		}

		public TblMigrationHistory(Alias alias) 
			:base(@"dbo", @"_MigrationHistory", alias)
		{
			MigrationId = CreateInt32Column(@"MigrationId", ColumnMeta.PrimaryKey().Identity());
			Filename = CreateStringColumn(@"Filename", 1000, true);
			TimeStamp = CreateDateTimeOffsetColumn(@"TimeStamp");
		}

		public Int32TableColumn MigrationId { get; }

		public StringTableColumn Filename { get; }

		public DateTimeOffsetTableColumn TimeStamp { get; }
	}
}
