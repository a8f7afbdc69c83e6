using Dratavo.IoT.ProtocolDefinitions.Models.Data;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// Property value with its unit, range and display precision, used when showing device
    /// readings.
    /// </summary>
    public class Property
    {
        /// <summary>
        /// Create default Property
        /// </summary>
        public Property()
        {
        }

        /// <summary>
        /// Create a Property that has been parsed.
        /// </summary>
        /// <param name="id">The name of the property stored property in the db model.</param>
        /// <param name="value">The value of the stored property.</param>
        /// <param name="unitOfMeasure">The unit of measure to use.</param>
        /// <param name="profileProperty">The property associated with the group.</param>
        /// <param name="range">The range that the unit is allowed to reach.</param>
        /// <param name="displayPrecision">A multiplier to avoid using decimals and to add precision to integers.
        /// Example: we need to display a value to 2dp
        /// using the precision multiplier we send it on as 200 instead
        /// then use the presentation formatter with precision of 2 to display it as per above</param>
        public Property(string id, string value, string unitOfMeasure, ProfileProperty profileProperty, Range range, double? displayPrecision)
        {
            // Value stays a string so non-numeric values pass through without being scaled by
            // DisplayPrecision.
            Value = value;
            UnitOfMeasure = unitOfMeasure;
            ProfileProperty = profileProperty;
            Range = range;
            // Null means no scaling; e.g. 1.25 stored as 125 with precision 100.
            DisplayPrecision = displayPrecision;
            Id = id;
        }

        /// <summary>
        /// Name of the stored property.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }

        /// <summary>
        /// Value of the property.
        /// </summary>
        [JsonPropertyName("value")]
        public string Value { get; set; }

        /// <summary>
        /// Unit of measure to used when referring to the value.
        /// </summary>
        [JsonPropertyName("unitOfMeasure")]
        public string UnitOfMeasure { get; set; }

        /// <summary>
        /// Property that is used to determine what data to get from the groups property.
        /// </summary>
        [JsonPropertyName("profileProperty")]
        public ProfileProperty ProfileProperty { get; set; }

        /// <summary>
        /// Range that the unit can reach.
        /// </summary>
        [JsonPropertyName("range")]
        public Range Range { get; set; }

        /// <summary>
        /// The accuracy of the values to be displayed. 
        /// Measurements are stored as ints with a multiplier so that 1.25 may be stored as 125 with a multiplier of 100 unless it is String as we don't want to multiply that
        /// </summary>
        [JsonPropertyName("displayPrecision")]
        public double? DisplayPrecision { get; set; }

    }
}
