using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.State;

namespace Dratavo.IoT.ManagementServer.Services
{
    /// <summary>
    /// Provides helpers for converting stored device state into view models.
    /// </summary>
    public class DeviceStateProcessingService : IDeviceStateProcessingService
    {
        /// <summary>
        /// Converts stored properties into key/value pairs.
        /// </summary>
        /// <param name="stateLite">Device state; may be null, which yields no properties.</param>
        public IEnumerable<PropertyLiteView> GetPropertyLiteViewsFromState(StateLite stateLite)
        {
            // A null state or null Properties both yield an empty sequence. Select is deferred, so
            // the entries are read when the caller enumerates the result, in the dictionary's own
            // order.
            return (stateLite?.Properties ?? new Dictionary<string, string>())
                .Select(prop => new PropertyLiteView(prop.Key, prop.Value));
        }
    }
}
