/*
 * Describes a device search request as it arrives in JSON. It says which groups and device types
 * to search, whether deleted devices and subgroups count, and gives boolean filter expressions,
 * sorting, extra property ids to include, device state property ids and a UTC offset. The class
 * only holds these values; the code that handles the query reads them.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DeviceQueryView
    {
        /// <summary>
        /// Left out of the JSON, includeDeleted and includeSubGroups arrive as null rather than
        /// false, so a handler can tell absent from false. SortAsc is a plain bool and is simply
        /// false when absent.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("includeDeleted")]
        [System.Text.Json.Serialization.JsonPropertyName("includeDeleted")]
        public bool? IncludeDeleted { get; set; }

        /// <summary>
        /// The arrays and the list are null, not empty, when their key is missing from the request.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("groupIds")]
        [System.Text.Json.Serialization.JsonPropertyName("groupIds")]
        public int[] GroupIds { get; set; }

        [Newtonsoft.Json.JsonProperty("deviceTypeIds")]
        [System.Text.Json.Serialization.JsonPropertyName("deviceTypeIds")]
        public int[] DeviceTypeIds { get; set; }

        [Newtonsoft.Json.JsonProperty("includeSubGroups")]
        [System.Text.Json.Serialization.JsonPropertyName("includeSubGroups")]
        public bool? IncludeSubGroups { get; set; }

        /// <summary>
        /// Query and Filter have the same type, FilterExBoolBase, under separate keys. Nothing in
        /// this class combines them or picks one over the other.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("query")]
        [System.Text.Json.Serialization.JsonPropertyName("query")]
        public FilterExBoolBase Query { get; set; }

        [Newtonsoft.Json.JsonProperty("sortProperty")]
        [System.Text.Json.Serialization.JsonPropertyName("sortProperty")]
        public string SortProperty { get; set; }

        [Newtonsoft.Json.JsonProperty("sortAsc")]
        [System.Text.Json.Serialization.JsonPropertyName("sortAsc")]
        public bool SortAsc { get; set; }

        [Newtonsoft.Json.JsonProperty("includedNoIndexPropertyIds")]
        [System.Text.Json.Serialization.JsonPropertyName("includedNoIndexPropertyIds")]
        public string[] IncludedNoIndexPropertyIds { get; set; }

        /// <summary>
        /// Nullable, so a request without utcOffset leaves it null rather than zero.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("utcOffset")]
        [System.Text.Json.Serialization.JsonPropertyName("utcOffset")]
        public int? UtcOffset { get; set; }

        [Newtonsoft.Json.JsonProperty("deviceStatePropIds")]
        [System.Text.Json.Serialization.JsonPropertyName("deviceStatePropIds")]
        public List<string> DeviceStatePropIds { get; set; }

        [Newtonsoft.Json.JsonProperty("filter")]
        [System.Text.Json.Serialization.JsonPropertyName("filter")]
        public FilterExBoolBase Filter { get; set; }
    }
}
