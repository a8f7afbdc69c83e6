using Dratavo.Connect.ManagementServer.DataStructures.Configurations;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.DataStructures
{
    /// <summary>
    /// Join row between a property-based group mapping and one device type.
    /// </summary>
    public class DeviceTypeInGroupMapping : IDatabaseEntity
    {
        public int Id { get; set; }

        /// <summary>
        /// Foreign key backing the GroupMapping navigation.
        /// </summary>
        public int GroupMappingId { get; set; }

        /// <summary>
        /// DeviceType is not connected to DeviceType entity using Entity Framework Core relationship is because DeviceType is cached entity and virtual tables
        /// from InMemoryEntityAccessor cannot be used in relationships.
        /// </summary>
        public int DeviceTypeId { get; set; }
        /// <summary>
        /// Navigation property for GroupMappingId.
        /// </summary>
        public virtual PropertyBasedGroupMaping GroupMapping { get; set; }
    }
}
