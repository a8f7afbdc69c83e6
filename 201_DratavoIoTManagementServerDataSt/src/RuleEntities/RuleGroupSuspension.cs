using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.RuleEntities
{
    /// <summary>
    /// Holds list of groups suspended by rule disabled
    /// </summary>
    public class RuleGroupSuspension : IDatabaseEntity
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
        /// Represents the group identifier for the device group which are suspended by disabling rule.
        /// </summary>
        public int DeviceGroupId { get; set; }

        /// <summary>
        /// Represents the navigation property for rule.
        /// </summary>
        public virtual Rule Rule { get; set; }

        /// <summary>
        /// Represents the navigation property for group.
        /// </summary>
        public virtual DeviceGroup DeviceGroup { get; set; }
    }
}
