/*
 * Maps dbo.FeatureToggles, rows pairing an optional toggle name with a required enabled flag under
 * an identity Id.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblFeatureToggles : TableBase
    {
        public TblFeatureToggles() : this(Alias.Auto)
        {
        }

        public TblFeatureToggles(Alias alias) : base("dbo", "FeatureToggles", alias)
        {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            // ToggleName has no unique constraint or index, so duplicate names are allowed and
            // lookups by name scan the table.
            ToggleName = CreateNullableStringColumn(nameof(ToggleName), null, true);
            IsEnabled = CreateBooleanColumn(nameof(IsEnabled));
        }

        public Int32TableColumn Id { get; }
        public NullableStringTableColumn ToggleName { get; }
        public BooleanTableColumn IsEnabled { get; }
    }
}
