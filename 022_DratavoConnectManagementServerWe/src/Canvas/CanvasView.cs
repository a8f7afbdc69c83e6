using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas
{
    /// <summary>
    /// Canvas view
    /// </summary>
    public class CanvasView
    {
        /// <summary>
        /// Canvas Id.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Canvas name.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("name")]
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// Canvas description.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("description")]
        [JsonPropertyName("description")]
        public string? Description { get; set; }

        /// <summary>
        /// Canvas JSON data.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("jsonBlob")]
        [JsonPropertyName("jsonBlob")]
        public string? JsonBlob { get; set; }

        /// <summary>
        /// Canvas created date.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("createdDate")]
        [JsonPropertyName("createdDate")]
        public DateTimeOffset CreatedDate { get; set; }

        /// <summary>
        /// Canvas modified date.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("modifiedDate")]
        [JsonPropertyName("modifiedDate")]
        public DateTimeOffset ModifiedDate { get; set; }

        /// <summary>
        /// Canvas created by user's Id.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("createdByUserId")]
        [JsonPropertyName("createdByUserId")]
        public int? CreatedByUserId { get; set; }

        /// <summary>
        /// Canvas unique Id.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("uniqueId")]
        [JsonPropertyName("uniqueId")]
        public string? UniqueId { get; set; }

        /// <summary>
        /// Checks if canvas is hidden.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("hidden")]
        [JsonPropertyName("hidden")]
        public bool Hidden { get; set; }

        /// <summary>
        /// Canvas type is built in, custom, packaged
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public CanvasType CanvasType { get; set; }

        /// <summary>
        /// Canvas Model names compatible 
        /// </summary>
        [Newtonsoft.Json.JsonProperty("modelNames")]
        [JsonPropertyName("modelNames")]
        public List<string> ModelNames { get; set; }

        /// <summary>
        /// Canvas device type id mapped
        /// </summary>
        [Newtonsoft.Json.JsonProperty("deviceTypeId")]
        [JsonPropertyName("deviceTypeId")]
        public int? DeviceTypeId { get; set; }

        /// <summary>
        /// Canvas device group ids
        /// </summary>
        [Newtonsoft.Json.JsonProperty("deviceGroupIds")]
        [JsonPropertyName("deviceGroupIds")]
        public int[]? DeviceGroupIds { get; set; }

        /// <summary>
        /// Canvas thumnail data
        /// </summary>
        [Newtonsoft.Json.JsonProperty("thumbnail")]
        [JsonPropertyName("thumbnail")]
        public string? Thumbnail { get; set; }

        /// <summary>
        /// Ctor.
        /// </summary>
        public CanvasView()
        {
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        public CanvasView(Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.Canvas canvas, int[]? deviceGroupIds = null)
        {
            // Copies every mapped field of the stored canvas; a field added to both types must be
            // added here too or it will stay at its default.
            Id = canvas.Id;
            Name = canvas.Name;
            Description = canvas.Description;
            JsonBlob = canvas.JsonBlob;
            CreatedDate = canvas.CreatedDate;
            ModifiedDate = canvas.ModifiedDate;
            CreatedByUserId = canvas.CreatedByUserId;
            UniqueId = canvas.UniqueId;
            Hidden = canvas.Hidden;
            // CanvasType is carried on the view for server-side use only, since both serializers
            // ignore it.
            CanvasType = canvas.CanvasType;
            // The list is assigned, not copied, so changes through the view reach the source
            // canvas's list.
            ModelNames = canvas.ModelNames;
            DeviceTypeId = canvas.DeviceTypeId;
            // Group ids come from the caller rather than the canvas and stay null when none are
            // passed, which is serialized as null rather than an empty array.
            DeviceGroupIds = deviceGroupIds;
            // Assignment order has no effect; each line only sets one property from its matching
            // source member.
            Thumbnail = canvas.Thumbnail;
        }
    }
}
