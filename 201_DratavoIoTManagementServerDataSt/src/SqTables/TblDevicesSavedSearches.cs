/*
 * Maps dbo.DevicesSavedSearches for the IoT management server: each row stores a query string with
 * an optional name, a custom-attribute flag and a last-modified time.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables
{
    public class TblDevicesSavedSearches : TableBase
    {
        public TblDevicesSavedSearches() : this(Alias.Auto)
        {
        }

        public TblDevicesSavedSearches(Alias alias) : base("dbo", "DevicesSavedSearches", alias)
        {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            Name = CreateNullableStringColumn(nameof(Name), null, true);
            // Query is required while Name may be null; neither is given a fixed size.
            Query = CreateStringColumn(nameof(Query), null, true);
            // ContainsCustomAttribute and LastModifiedDate get no default, so every insert must
            // set them.
            ContainsCustomAttribute = CreateBooleanColumn(nameof(ContainsCustomAttribute), null);
            LastModifiedDate = CreateDateTimeOffsetColumn(nameof(LastModifiedDate), null);
        }

        public Int32TableColumn Id { get; }
        public NullableStringTableColumn Name { get; }
        public StringTableColumn Query { get; }
        public BooleanTableColumn ContainsCustomAttribute { get; }
        public DateTimeOffsetTableColumn LastModifiedDate { get; }
    }
}
