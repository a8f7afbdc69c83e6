using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// This is a join table mapping between StoredProperty and DeviceTypes tables
    /// </summary>
    public class StoredPropertyDeviceType : IDatabaseEntity
    {
        /// <summary>
        /// Primary key - do not specify or alter on manipulations, always send value -1
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Foreign key referencing StoredProp entry
        /// </summary>
        public int StoredPropertyId { get; set; }

        /// <summary>
        /// Foreign key referencing Device Type entry - can be either "existing" or "-1", indicating all device types
        /// </summary>
        public int DeviceTypeId { get; set; }

        /// <summary>
        /// Foreign key of the stored property
        /// Not included in the API calls because it reduces query time on GetStoredProperty()
        /// into Stored Property meta data table - do not specify or alter on manipulations,
        /// always send value -1
        /// </summary>
        [JsonIgnore]
        public virtual StoredProperty StoredProperty { get; set; }

        /// <summary>
        /// Foreign key of the Device Type
        /// Not included in the API calls - do not specify or alter on manipulations,
        /// always send value -1
        /// </summary>
        [JsonIgnore]
        public virtual DeviceType DeviceType { get; set; }
    }
}
