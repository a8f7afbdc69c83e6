/*
 * Groups the action forms of one protocol under its numeric id and name. Actions starts empty so
 * items can be added straight away, and both serializers use the same keys.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms
{
    public class ProtocolActionsView
    {
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("actions")]
        [JsonPropertyName("actions")]
        public List<ActionFormView> Actions { set; get; } = new List<ActionFormView>();
    }
}
