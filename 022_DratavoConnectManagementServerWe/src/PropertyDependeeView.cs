/*
 * Pairs a property id with the string ids in DependeePropertyIds, using the same JSON names for
 * Newtonsoft.Json and System.Text.Json; the collection has no default and stays null when absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class PropertyDependeeView
    {
        [JsonProperty("propertyId")]
        [JsonPropertyName("propertyId")]
        public string PropertyId { get; set; }

        [JsonProperty("dependeePropertyIds")]
        [JsonPropertyName("dependeePropertyIds")]
        public IReadOnlyCollection<string> DependeePropertyIds { get; set; }
    }
}
