/*
 * Maps a profile ResourceType to a web view and back: its data type, optional enum values and
 * range, and read and write flags. The nested enum and range parts are handed to EnumView and
 * RangeView.
 */
using Newtonsoft.Json;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using JsonIncludeAttribute = System.Text.Json.Serialization.JsonIncludeAttribute;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ResourceTypeView
    {
        /// <summary>
        /// This is the only constructor. A null resourceType returns early and leaves every
        /// property at its default: a default Type, null nested views and both flags false.
        /// </summary>
        public ResourceTypeView(ResourceType resourceType)
        {
            if (resourceType == null)
            {
                return;
            }

            Type = resourceType.Type;
            // Nested views are built only when the source part exists, so missing enum or range
            // values stay null rather than becoming empty views.
            EnumValues = resourceType.EnumValues == null ? null : new EnumView(resourceType.EnumValues);
            RangeValues = resourceType.RangeValues == null ? null : new RangeView(resourceType.RangeValues);
            Readable = resourceType.Readable;
            Writable = resourceType.Writable;
        }

        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public PropertyType Type { get; set; }

        [JsonProperty("enumValues")]
        [JsonPropertyName("enumValues")]
        public EnumView EnumValues { get; set; }
        [JsonProperty("rangeValues")]
        [JsonPropertyName("rangeValues")]
        public RangeView RangeValues { get; set; }
        [JsonProperty("readable")]
        [JsonPropertyName("readable")]
        public bool Readable { get; set; }
        [JsonProperty("writable")]
        [JsonPropertyName("writable")]
        public bool Writable { get; set; }

        /// <summary>
        /// Null nested views convert back to null, so a round trip keeps missing enum and range
        /// values missing.
        /// </summary>
        public ResourceType ConvertToDataStructure()
        {
            return new ResourceType
            {
                Type = Type,
                EnumValues = EnumValues?.ConvertToDataStructure(),
                RangeValues = RangeValues?.ConvertToDataStructure(),
                Readable = Readable,
                Writable = Writable
            };
        }
    }
}
