using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    /// <summary>
    /// Represents the ActionConfigurationDeviceType table in the database.
    /// </summary>
    public class TblActionConfigurationDeviceType : TableBase
    {
        public TblActionConfigurationDeviceType() : this(Alias.Auto)
        {

        }
        /// <summary>
        /// Each row links one action configuration to one device type, so a configuration with
        /// three device types has three rows.
        /// </summary>
        public TblActionConfigurationDeviceType(Alias alias) : base("dbo", "ActionConfigurationDeviceType", alias)
        {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            ActionConfigurationId = CreateInt32Column(nameof(ActionConfigurationId), ColumnMeta.ForeignKey<TblActionConfiguration>(t => t.Id));
            // DeviceTypeId has no foreign key here, so the database does not check that the value
            // exists. No unique constraint stops the same pair being added twice.
            DeviceTypeId = CreateInt32Column(nameof(DeviceTypeId));

            // The index serves the usual lookup of every device type for a single configuration.
            AddIndex(ActionConfigurationId);
        }
        /// <summary>
        /// Gets the Id column of the ActionConfigurationDeviceType table.
        /// </summary>
        public Int32TableColumn Id { get; }

        /// <summary>
        /// The Id of the action configuration.
        /// </summary>
        public Int32TableColumn ActionConfigurationId { get; }

        /// <summary>
        /// The Id of the device type of the action. 
        /// </summary>
        public Int32TableColumn DeviceTypeId { get; }
    }
}
