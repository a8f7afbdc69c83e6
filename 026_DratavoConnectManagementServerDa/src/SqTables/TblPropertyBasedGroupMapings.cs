/*
 * Describes the dbo.PropertyBasedGroupMapings table to SqExpress so that queries and schema work
 * can refer to its columns by type. The constructor creates every column against the chosen alias,
 * declares keys and defaults, and adds two indexes. The get-only properties then return those
 * column objects. Each row names a required target device group in TargetGroupId. The row's other
 * values sit mostly in nullable text columns, such as the three IP address columns, FqdnMatch,
 * Model and Manufacturer.
 */
using System.CodeDom.Compiler;
using SqExpress;
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblPropertyBasedGroupMapings : SqExpress.TableBase
    {
        /// <summary>
        /// Chains to the alias constructor with SqExpress's automatic alias, so a plain new
        /// instance works in a query without naming an alias.
        /// </summary>
        public TblPropertyBasedGroupMapings()
            : this(SqExpress.Alias.Auto)
        {
        }

        /// <summary>
        /// Pass an explicit alias when this table appears more than once in one query; every column
        /// created below is bound to the alias given here.
        /// </summary>
        public TblPropertyBasedGroupMapings(SqExpress.Alias @alias)
            : base("dbo", "PropertyBasedGroupMapings", @alias)
        {
            // Identity primary key, so the database assigns Id on insert.
            Id = base.CreateInt32Column("Id", SqExpress.ColumnMeta.PrimaryKey().Identity());
            // The three IP address columns are nullable text capped at 128 characters each.
            IpAddressFrom = base.CreateNullableStringColumn("IpAddressFrom", 128);
            IpAddressTo = base.CreateNullableStringColumn("IpAddressTo", 128);
            IpAddressMask = base.CreateNullableStringColumn("IpAddressMask", 128);
            // Required foreign key to TblDeviceGroups.Id; unlike the text columns it cannot be
            // null, so every mapping names a target group.
            TargetGroupId = base.CreateInt32Column("TargetGroupId", SqExpress.ColumnMeta.ForeignKey<TblDeviceGroups>(t => t.Id));
            IsEnabled = base.CreateBooleanColumn("IsEnabled");
            Name = base.CreateNullableStringColumn("Name");
            FqdnMatch = base.CreateNullableStringColumn("FqdnMatch");
            // Non-null foreign key to TblSecurityUsers.Id that takes the value 0 when an insert
            // leaves it out.
            CreatedByUserId = base.CreateInt32Column("CreatedByUserId", SqExpress.ColumnMeta.DefaultValue(0).ForeignKey<TblSecurityUsers>(t => t.Id));
            // The default is the minimum DateTimeOffset value at offset zero, and it is used when
            // an insert gives no creation date.
            CreationDate = base.CreateDateTimeOffsetColumn("CreationDate", SqExpress.ColumnMeta.DefaultValue("0001-01-01T00:00:00.000+00:00"));
            MappingProperty = base.CreateInt32Column("MappingProperty", SqExpress.ColumnMeta.DefaultValue(0));
            // Kept as a single nullable string, so the schema places no constraint on its
            // contents.
            SourceGroupIdsString = base.CreateNullableStringColumn("SourceGroupIdsString");
            Model = base.CreateNullableStringColumn("Model");
            Manufacturer = base.CreateNullableStringColumn("Manufacturer");
            // Capped at 1024 characters, while Name, FqdnMatch, Model, Manufacturer and
            // SourceGroupIdsString are created without a length.
            AutoNameTemplate = base.CreateNullableStringColumn("AutoNameTemplate", 1024);
            // Both foreign-key columns get an index.
            base.AddIndex(CreatedByUserId);
            base.AddIndex(TargetGroupId);
        }

        /// <summary>
        /// All fifteen properties carry the same SqModel attribute, which groups every column under
        /// the SqExpress model name SqPropertyBasedGroupMappingEfDto.
        /// </summary>
        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.Int32TableColumn Id { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.NullableStringTableColumn IpAddressFrom { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.NullableStringTableColumn IpAddressTo { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.NullableStringTableColumn IpAddressMask { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.Int32TableColumn TargetGroupId { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.BooleanTableColumn IsEnabled { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.NullableStringTableColumn Name { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.NullableStringTableColumn FqdnMatch { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.Int32TableColumn CreatedByUserId { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.DateTimeOffsetTableColumn CreationDate { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.Int32TableColumn MappingProperty { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.NullableStringTableColumn SourceGroupIdsString { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.NullableStringTableColumn Model { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.NullableStringTableColumn Manufacturer { get; }

        [SqExpress.SqModelAttribute("SqPropertyBasedGroupMappingEfDto")]
        public SqExpress.NullableStringTableColumn AutoNameTemplate { get; }
    }
}
