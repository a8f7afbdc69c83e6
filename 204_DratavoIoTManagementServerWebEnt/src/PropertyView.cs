using Newtonsoft.Json;
using Dratavo.IoT.Common.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.State;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    /// <summary>
    /// Web entity representing device profile's property.
    /// </summary>
    public class PropertyView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyView" /> class.
        /// </summary>
        public PropertyView()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyView" /> class.
        /// </summary>
        /// <param name="property">Device profile's property.</param>
        public PropertyView(StateProperty property)
        {
            // The property must not be null, since every field below reads from it.
            Id = property.Id;
            // NoIndexId takes the profile property id rather than Id, so the JSON carries both
            // identifiers.
            NoIndexId = property.ProfilePropertyId;
            ShortName = property.Name;
            LongName = property.LongName;
            // The value is copied as is; this constructor applies no unit conversion even when
            // HasConversion is set.
            Value = property.Value;
            IsInherited = property.IsInherited;
            HasConversion = property.HasConversion;
            Type = property.Type != null ? property.Type.Type : default(BasicType);
            // The unit fields stay null when the type carries none, and Newtonsoft's default
            // settings write them as JSON null.
            UnitOfMeasure = property.Type?.UnitOfMeasure;
            PreferredMetricUnits = property.Type?.PreferredMetricUnits;
            PreferredImperialUnits = property.Type?.PreferredImperialUnits;
            // Range and Enum views are built only when the type supplies those values. Otherwise
            // "range" and "enum" serialize as null, not as empty objects, so clients must check
            // for null.
            Range = property.Type?.RangeValues != null ? new RangeView(property.Type.RangeValues) : null;
            Enum = property.Type?.EnumValues != null ? new EnumView(property.Type.EnumValues) : null;
        }

        /// <summary>
        /// Id of the property.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Id of the profile property.
        /// </summary>
        [JsonProperty("noIndexId")]
        public string NoIndexId { get; set; }

        /// <summary>
        /// Name of the property.
        /// </summary>
        [JsonProperty("shortName")]
        public string ShortName { get; set; }

        /// <summary>
        /// Long name of the property.
        /// </summary>
        [JsonProperty("longName")]
        public string LongName { get; set; }

        /// <summary>
        /// Value of the property.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Type of the property.
        /// </summary>
        [JsonProperty("type")]
        public BasicType Type { get; set; }

        /// <summary>
        /// Unit of measure type used by property.
        /// </summary>
        [JsonProperty("unitOfMeasure")]
        public string UnitOfMeasure { get; set; }

        /// <summary>
        /// Preferred metric units type used by property.
        /// </summary>
        [JsonProperty("preferredMetricUnits")]
        public string PreferredMetricUnits { get; set; }

        /// <summary>
        /// Preferred imperial units type in used by property.
        /// </summary>
        [JsonProperty("preferredImperialUnits")]
        public string PreferredImperialUnits { get; set; }

        /// <summary>
        /// Enum value of the property.
        /// </summary>
        [JsonProperty("enum")]
        public EnumView Enum { get; set; }

        /// <summary>
        /// Range value of the property.
        /// </summary>
        [JsonProperty("range")]
        public RangeView Range { get; set; }

        /// <summary>
        /// Flag indicating whether property is inherited.
        /// </summary>
        [JsonProperty("isInherited")]
        public bool IsInherited { get; set; }

        /// <summary>
        /// Flag property is calculated by conversion.
        /// </summary>
        [JsonProperty("hasConversion")]
        public bool HasConversion { get; set; }
    }
}
