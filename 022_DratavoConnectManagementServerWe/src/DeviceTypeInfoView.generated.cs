/*
 * Summarizes a device type for JSON output: its id, its name, the protocol and model names tied to
 * it, and whether it is deactivated. Newtonsoft.Json and System.Text.Json use matching keys.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DeviceTypeInfoView
    {
        [Newtonsoft.Json.JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public int Id { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Typed as IEnumerable, so whatever sequence is assigned is enumerated at serialization
        /// time, and null is written as JSON null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("protocols")]
        [System.Text.Json.Serialization.JsonPropertyName("protocols")]
        public IEnumerable<string> Protocols { get; set; }

        [Newtonsoft.Json.JsonProperty("models")]
        [System.Text.Json.Serialization.JsonPropertyName("models")]
        public IEnumerable<string> Models { get; set; }

        [Newtonsoft.Json.JsonProperty("deactivated")]
        [System.Text.Json.Serialization.JsonPropertyName("deactivated")]
        public bool Deactivated { get; set; }
    }
}
