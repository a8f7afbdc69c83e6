/*
 * Maps dbo.AutoNameIncrementers for SqExpress: Id is a database-assigned identity key, Name a
 * nullable Unicode string of up to 90 characters, and NextValue a non-null Int32 with no default,
 * so every insert must give it.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    using SqExpress;

    public class TblAutoNameIncrementers : TableBase
    {
        public TblAutoNameIncrementers() : this(Alias.Auto)
        {
        }

        public TblAutoNameIncrementers(Alias alias) : base("dbo", "AutoNameIncrementers", alias)
        {
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            this.Name = this.CreateNullableStringColumn("Name", 90, true, false, null);
            this.NextValue = this.CreateInt32Column("NextValue");
        }

        public Int32TableColumn Id { get; }
        public NullableStringTableColumn Name { get; }
        public Int32TableColumn NextValue { get; }
    }
}
