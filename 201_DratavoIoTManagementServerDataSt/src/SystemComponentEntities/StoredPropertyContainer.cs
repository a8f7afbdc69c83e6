using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Container for stored property entry.
    /// </summary>
    public class StoredPropertyContainer
    {
        /// <summary>
        /// </summary>
        public StoredProperty StoredProperty { get; init; }

        /// <summary>
        /// </summary>
        public List<(StoredPropertyDeviceType StoredPropertyDeviceType, ProfileRepresentation ProfileRepresentation)> StoredPropertyPerDeviceType { get; init; }

        /// <summary>
        /// Indicates true in the case if the User doesn't have access to the Device Groups that are using the stored property 
        /// </summary>
        public bool LimitedAccess { get; init; }
    }
}
