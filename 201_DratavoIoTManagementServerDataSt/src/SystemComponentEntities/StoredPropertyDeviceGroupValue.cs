using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Device group property.
    /// </summary>
    public class StoredPropertyDeviceGroupValue
    {
        /// <summary>
        /// </summary>
        public int StoredPropertyDeviceGroupAttributeId { get; set; }

        /// <summary>
        /// </summary>
        public int DeviceGroupId { get; set; }

        /// <summary>
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// </summary>
        public DateTimeOffset Created { get; set; }

        /// <summary>
        /// </summary>
        public DateTimeOffset Updated { get; set; }
    }
}
