using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas
{
    /// <summary>
    /// Generic class for canvas item's list
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CanvasItemListView<T>
    {
        /// <summary>
        /// List of canvas items
        /// </summary>
        [JsonProperty("items")]
        [JsonPropertyName("items")]
        public List<T>? Items { get; set; }
    }
}
