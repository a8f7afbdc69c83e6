/*
 * Describes dbo.Settings as name and JSON pairs keyed by an identity Id. Name is limited to 128
 * characters, and neither Name nor Json is required or declared unique.
 */
using SqExpress;

namespace Dratavo.Connect.LoggingService.Database.Ado.SqTables
{	public class TblSettings : TableBase
	{
		public TblSettings() 
			:this(Alias.Auto)
		{
		}

		public TblSettings(Alias alias) 
			:base(@"dbo", @"Settings", alias)
		{
			Id = CreateInt32Column(@"Id", ColumnMeta.PrimaryKey().Identity());
			Name = CreateNullableStringColumn(@"Name", 128, true);
			Json = CreateNullableStringColumn(@"Json", null, true);
		}

		public Int32TableColumn Id { get; }

		public NullableStringTableColumn Name { get; }

		public NullableStringTableColumn Json { get; }
	}
}
