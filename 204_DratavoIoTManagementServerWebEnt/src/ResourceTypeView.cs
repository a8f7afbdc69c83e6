/*
 * Maps a profile ResourceType to and from its web form. The type, the readable and writable flags
 * and optional enum and range details are carried over, and the nested objects are wrapped in
 * EnumView and RangeView. The constructor and ConvertToDataStructure mirror each other.
 */
using Newtonsoft.Json;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ResourceTypeView
    {
        /// <summary>
        /// There is no parameterless constructor; a null resourceType leaves every property at its
        /// default: Type at its default value, both nested views null, and both flags false.
        /// </summary>
        public ResourceTypeView(ResourceType resourceType)
        {
            if (resourceType == null)
            {
                return;
            }

            Type = resourceType.Type;
            // The nested views are built only when the source value exists, so absent enum or
            // range data stays null instead of becoming an empty view.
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
        /// Builds a new ResourceType; the null-conditional calls carry null nested views through as
        /// null.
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
