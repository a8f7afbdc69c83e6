/*
 * Carries one titled card of property entries to and from JSON, with both Newtonsoft and
 * System.Text.Json attributes naming the same camelCase keys.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures;

namespace Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Cards
{
    public class InfoCardView
    {
        [JsonProperty("title")]
        [JsonPropertyName("title")]
        public string Title { get; set; }

        [JsonProperty("infoCardItems")]
        [JsonPropertyName("infoCardItems")]
        public List<PropertyLiteView> InfoCardItems { get; set; }
    }
}
