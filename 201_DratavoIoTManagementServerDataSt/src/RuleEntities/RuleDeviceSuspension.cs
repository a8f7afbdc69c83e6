using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.RuleEntities
{
    /// <summary>
    /// Holds list devices which suspended by rule disabled
    /// </summary>
    public class RuleDeviceSuspension : IDatabaseEntity
    {
        /// <summary>
        /// Represents the unique identifier for this object, not the device.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Rule identifier.
        /// </summary>
        public int RuleId { get; set; }

        /// <summary>
        /// Represents the device identifier for the device which are suspended by disabling rule.
        /// </summary>
        public int DeviceId { get; set; }

        /// <summary>
        /// Represents the navigation property for rule.
        /// </summary>
        public virtual Rule Rule { get; set; }

        /// <summary>
        /// Represents the navigation property for device.
        /// </summary>
        public virtual Device Device { get; set; }
    }
}
