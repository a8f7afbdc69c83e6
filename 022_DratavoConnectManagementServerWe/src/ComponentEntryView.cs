/*
 * Wraps a logging service ComponentEntry for JSON output by copying its id and name.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.LoggingService.Models;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ComponentEntryView
    {
        /// <summary>
        /// This is the only constructor, and a null componentEntry throws NullReferenceException on
        /// the first read.
        /// </summary>
        public ComponentEntryView(ComponentEntry componentEntry)
        {
            ComponentId = componentEntry.ComponentId;
            ComponentName = componentEntry.ComponentName;
        }

        [JsonProperty("componentId")]
        [JsonPropertyName("componentId")]
        public string ComponentId { get; set; }

        [JsonProperty("componentName")]
        [JsonPropertyName("componentName")]
        public string ComponentName { get; set; }
    }
}
