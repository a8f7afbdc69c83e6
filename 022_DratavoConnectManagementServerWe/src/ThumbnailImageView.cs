/*
 * Flat JSON view of a thumbnail image with four string properties, named the same for
 * System.Text.Json and Newtonsoft.Json, and no logic.
 */
#nullable disable

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ThumbnailImageView
    {
        [Newtonsoft.Json.JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("contentType")]
        [System.Text.Json.Serialization.JsonPropertyName("contentType")]
        public string ContentType { get; set; }

        /// <summary>
        /// The image content travels as a string in the JSON body, not as a byte array.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("content")]
        [System.Text.Json.Serialization.JsonPropertyName("content")]
        public string Content { get; set; }
    }
}
