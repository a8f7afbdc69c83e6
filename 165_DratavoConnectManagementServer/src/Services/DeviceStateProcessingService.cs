/*
 * Turns a lite device state's property map into a sequence of key/value view objects.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Dratavo.Connect.ManagementServer.Services
{
    public class DeviceStateProcessingService : IDeviceStateProcessingService
    {
        public IEnumerable<PropertyLiteView> GetPropertyLiteViewsFromState(StateLite? stateLite)
        {
            // A null state or null map yields an empty sequence instead of null; Select is
            // deferred, so views are built on enumeration.
            return (stateLite?.Properties ?? new Dictionary<string, string>())
                .Select(prop => new PropertyLiteView(prop.Key, prop.Value));
        }
    }
}
