using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings
{
    /// <summary>
    /// Google Cloud Pub/Sub settings exchanged with the admin page. The service account key is sent
    /// in as a file and never sent back.
    /// </summary>
    public class GoogleCloudPubSubConfigView
    {
        /// <summary>
        /// Used when the admin page's JSON is deserialized.
        /// </summary>
        public GoogleCloudPubSubConfigView()
        {
        }

        public GoogleCloudPubSubConfigView(GoogleCloudPubSubConfig config)
        {
            // ServiceAccountKeyJsonFile is not filled from the config, so views sent back carry it
            // as null.
            Enabled = config.Enabled;
            ProjectId = config.ProjectId;
            PrinterEventTopicId = config.PrinterEventTopicId;
            HealthEventTopicId = config.HealthEventTopicId;
        }

        /// <summary>
        /// Both serializers' attributes give the same names whichever serializer handles the view.
        /// </summary>
        [JsonProperty("enabled")]
        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("serviceAccountKeyJsonFile")]
        [JsonPropertyName("serviceAccountKeyJsonFile")]
        public FileView ServiceAccountKeyJsonFile { get; set; }

        [JsonProperty("projectId")]
        [JsonPropertyName("projectId")]
        public string ProjectId { get; set; }

        [JsonProperty("printerEventTopicId")]
        [JsonPropertyName("printerEventTopicId")]
        public string PrinterEventTopicId { get; set; }

        [JsonProperty("healthEventTopicId")]
        [JsonPropertyName("healthEventTopicId")]
        public string HealthEventTopicId { get; set; }
    }
}
