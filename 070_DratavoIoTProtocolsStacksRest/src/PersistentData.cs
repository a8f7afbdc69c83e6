/*
 * Holds API settings keyed by device id and zone name in a dictionary that can be shared across
 * threads.
 */
using System.Collections.Concurrent;

using Newtonsoft.Json;

using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    public class PersistentData
    {
        /// <summary>
        /// Tuple keys need the custom converter, since Json.NET writes dictionary keys as strings.
        /// </summary>
        [JsonConverter(typeof(PersistentDataTupleKeyConverter))]
        public ConcurrentDictionary<(string DeviceId, string ZoneName), Settings> ApiSettings { get; set; } = new ConcurrentDictionary<(string DeviceId, string ZoneName), Settings>();
    }
}
