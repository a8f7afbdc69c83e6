/*
 * Pairs a property id with the string ids in DependentPropertyIds, using the same JSON names for
 * both serializers; the collection has no default and stays null when absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class PropertyDependencyView
    {
        [JsonProperty("propertyId")]
        [JsonPropertyName("propertyId")]
        public string PropertyId { get; set; }

        [JsonProperty("dependentPropertyIds")]
        [JsonPropertyName("dependentPropertyIds")]
        public IReadOnlyCollection<string> DependentPropertyIds { get; set; }
    }
}
