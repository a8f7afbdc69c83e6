using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDataEncryptionKeys : TableBase
    {
        public TblDataEncryptionKeys() : this(Alias.Auto)
        {
        }

        public TblDataEncryptionKeys(Alias alias) : base("dbo", "DataEncryptionKeys", alias)
        {
            // Id is an identity key that the database assigns on insert.
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            Name = CreateNullableStringColumn("Name");
            Value = CreateNullableStringColumn("Value");
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn Name { get; }

        public NullableStringTableColumn Value { get; }
    }
}
