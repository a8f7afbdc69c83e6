using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    /// <summary>
    /// Represents the ActionConfiguration table in the database.
    /// </summary>
    public class TblActionConfiguration : TableBase
    {
        /// <summary>
        /// Uses an automatically assigned alias, so separate instances can appear in one query
        /// without their aliases clashing.
        /// </summary>
        public TblActionConfiguration() : this(Alias.Auto)
        {

        }
        /// <summary>
        /// Every table instance maps to dbo.ActionConfiguration. The alias only changes how this
        /// instance is referenced inside a query.
        /// </summary>
        public TblActionConfiguration(Alias alias) : base("dbo", "ActionConfiguration", alias)
        {
            // Identity primary key: the database assigns Id, so inserts should leave it out and
            // read the generated value back.
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            // A null size gives the column no fixed length. Name is non-nullable, unlike
            // Description below.
            Name = CreateStringColumn(nameof(Name), null, isUnicode: true);
            Description = CreateNullableStringColumn(nameof(Description), null, isUnicode: true);
            CreationDate = CreateDateTimeOffsetColumn(nameof(CreationDate));
            LastModifiedDate = CreateDateTimeOffsetColumn(nameof(LastModifiedDate));
            // Inputs are kept as one unbounded, non-nullable string, so a row cannot be written
            // without some value here.
            ActionConfigurationInputs = CreateStringColumn(nameof(ActionConfigurationInputs), null, isUnicode: true);
            // Both user columns must match an existing TblSecurityUsers.Id, so the referenced user
            // has to exist before the row is inserted.
            CreatedBy = CreateInt32Column(nameof(CreatedBy), ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            LastModifiedBy = CreateInt32Column(nameof(LastModifiedBy), ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            // The database fills in 0 only when an insert omits this column. An explicit value is
            // stored as given.
            NumberOfActions = CreateInt32Column(nameof(NumberOfActions), ColumnMeta.DefaultValue(0));
        }

        /// <summary>
        /// Gets the Id column of the ActionConfiguration table.
        /// </summary>
        public Int32TableColumn Id { get; }

        /// <summary>
        /// Gets the Name column of the ActionConfiguration table.
        /// </summary>
        public StringTableColumn Name { get; }

        /// <summary>
        /// Gets the Description column of the ActionConfiguration table.
        /// </summary>
        public NullableStringTableColumn
            Description
        { get; }

        /// <summary>
        /// Gets the DeviceTypeId column of the ActionConfiguration table.
        /// </summary>
        public Int32TableColumn DeviceTypeId { get; }

        /// <summary>
        /// Gets the CreationDate column of the ActionConfiguration table.
        /// </summary>
        public DateTimeOffsetTableColumn CreationDate { get; }

        /// <summary>
        /// Gets the LastModifiedDate column of the ActionConfiguration table.
        /// </summary>
        public DateTimeOffsetTableColumn LastModifiedDate { get; }

        /// <summary>
        /// Gets the ActionConfigurationInputs column of the ActionConfiguration table.
        /// </summary>
        public StringTableColumn ActionConfigurationInputs { get; }

        /// <summary>
        /// Gets the CreatedBy column of the ActionConfiguration table.
        /// </summary>
        public Int32TableColumn CreatedBy { get; }

        /// <summary>
        /// Gets the LastModifiedBy column of the ActionConfiguration table.
        /// </summary>
        public Int32TableColumn LastModifiedBy { get; }

        /// <summary>
        /// Gets the NumberOfActions column of the ActionConfiguration table.
        /// </summary>
        public Int32TableColumn NumberOfActions { get; }
    }
}
