/*
 * Maps the SecurityRoles table for SqExpress. The parameterless constructor picks an automatic
 * alias, while the other lets one query use the table more than once under distinct aliases.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables {
    public class TblSecurityRoles : TableBase {
        public TblSecurityRoles() : this(Alias.Auto) {
        }

        public TblSecurityRoles(Alias alias) : base("dbo", "SecurityRoles", alias) {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            // Name is a non-null Unicode string of up to 100 characters; ExternalId below is
            // nullable and has no length set.
            Name = CreateStringColumn(nameof(Name), 100, true);
            ExternalId = CreateNullableStringColumn(nameof(ExternalId), null, true);
            // Both timestamps carry a fixed database default and FixedPermissions defaults to
            // false, so inserts may leave these columns out.
            Created = CreateDateTimeOffsetColumn(nameof(Created), ColumnMeta.DefaultValue("0001-01-01T00:00:00.000+00:00"));
            LastModified = CreateDateTimeOffsetColumn(nameof(LastModified), ColumnMeta.DefaultValue("0001-01-01T00:00:00.000+00:00"));
            FixedPermissions = CreateBooleanColumn(nameof(FixedPermissions), ColumnMeta.DefaultValue(false));
        }

        public Int32TableColumn Id { get; }

        public StringTableColumn Name { get; }

        public NullableStringTableColumn ExternalId { get; }

        public DateTimeOffsetTableColumn Created { get; }

        public DateTimeOffsetTableColumn LastModified { get; }

        public BooleanTableColumn FixedPermissions { get; }
    }
}
