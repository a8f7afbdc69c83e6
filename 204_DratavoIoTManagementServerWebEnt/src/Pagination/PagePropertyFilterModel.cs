/*
 * Filter model as sent in JSON: a property path, its value as a string, and an operation.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.Pagination
{
    using Newtonsoft.Json;

    public class PagePropertyFilterModel : IPagePropertyFilterModel
    {
        /// <summary>
        /// JSON keys differ from the property names: propertyPath maps to Path and propertyValue
        /// maps to Value.
        /// </summary>
        [JsonProperty("propertyPath")]
        [System.Text.Json.Serialization.JsonPropertyName("propertyPath")]
        public string Path { get; set; }

        [JsonProperty("propertyValue")]
        [System.Text.Json.Serialization.JsonPropertyName("propertyValue")]
        public string Value { get; set; }

        [JsonProperty("operation")]
        [System.Text.Json.Serialization.JsonPropertyName("operation")]
        public PageFilterOperation Operation { get; set; }
    }
}
