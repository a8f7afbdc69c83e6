using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class BrowserInputAction
    {
        /// <summary>
        /// Serialized keys stay lowercase "id" and "inputs" whatever the property names are.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("inputs")]
        public IDictionary<string, Input> Inputs { get; set; }
    }
}
