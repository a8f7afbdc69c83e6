/*
 * Pairs a set of device ids with one BrowserInputActionView in a single JSON payload.
 * Newtonsoft.Json and System.Text.Json serialize both keys the same way.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DevicesActionExecutionView
    {
        /// <summary>
        /// IEnumerable, so any sequence can be assigned, and a missing key leaves it null rather
        /// than empty.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("deviceIds")]
        [System.Text.Json.Serialization.JsonPropertyName("deviceIds")]
        public IEnumerable<int> DeviceIds { get; set; }

        [Newtonsoft.Json.JsonProperty("inputAction")]
        [System.Text.Json.Serialization.JsonPropertyName("inputAction")]
        public BrowserInputActionView InputAction { get; set; }
    }
}
