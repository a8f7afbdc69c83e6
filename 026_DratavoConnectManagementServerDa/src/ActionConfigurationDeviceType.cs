/*
 * Database row joining an action configuration to a device type id; only the action configuration
 * side has a navigation property.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;

namespace Dratavo.Connect.ManagementServer.DataStructures
{
    public class ActionConfigurationDeviceType : IDatabaseEntity
    {
        public int Id { get; set; }
        public int ActionConfigurationId { get; set; }
        public int DeviceTypeId { get; set; }
        public virtual ActionConfiguration Actionconfiguration { get; set; }
    }
}
