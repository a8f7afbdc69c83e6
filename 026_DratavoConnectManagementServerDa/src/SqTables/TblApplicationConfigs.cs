/*
 * Maps dbo.ApplicationConfigs for SqExpress; the constructor creates two columns and the
 * properties expose them.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    using SqExpress;

    /// <summary>
    /// An Application configuration (a generic key value pair).
    /// </summary>
    public class TblApplicationConfigs : TableBase
    {
        public TblApplicationConfigs() : this(Alias.Auto)
        {
        }

        public TblApplicationConfigs(Alias alias) : base("dbo", "ApplicationConfigs", alias)
        {
            // Key is the primary key, so each key appears at most once; it holds up to 128 Unicode
            // characters, while Value is nullable with no length cap.
            this.Key = this.CreateStringColumn("Key", 128, true, false, ColumnMeta.PrimaryKey());
            this.Value = this.CreateNullableStringColumn("Value", null, true, false, null);
        }

        public StringTableColumn Key { get; }

        public NullableStringTableColumn Value { get; }
    }
}
