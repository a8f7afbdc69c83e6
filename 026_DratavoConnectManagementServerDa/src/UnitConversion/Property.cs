using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using System.Text.Json.Serialization;
// The project imports System for its files, whose System.Range would clash with the profile Range.
using Range = Dratavo.Connect.ProtocolDefinitions.Models.Data.Range;

namespace Dratavo.Connect.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// One value with its unit, profile property, allowed range and display precision, sent for
    /// conversion.
    /// </summary>
    public class Property
    {
        /// <summary>
        /// Parameterless constructor for System.Text.Json deserialization.
        /// </summary>
        public Property()
        {
            //Deserializing constructor
        }

        /// <summary>
        /// Parameter order differs from property order; id comes first here but is assigned last.
        /// </summary>
        public Property(string id, string value, string unitOfMeasure, ProfileProperty profileProperty, Range range, double? displayPrecision)
        {
            Value = value;
            UnitOfMeasure = unitOfMeasure;
            ProfileProperty = profileProperty;
            Range = range;
            DisplayPrecision = displayPrecision;
            Id = id;
        }

        /// <summary>
        /// Value stays a string, so it has to be parsed before any numeric conversion.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }

        /// <summary>
        /// The value that the user is going to convert
        /// </summary>
        [JsonPropertyName("value")]
        public string Value { get; set; }

        /// <summary>
        /// The unit associated with the value that a user is going to convert
        /// </summary>
        [JsonPropertyName("unitOfMeasure")]
        public string UnitOfMeasure { get; set; }

        /// <summary>
        /// The profile property of the value that a user is going to convert
        /// </summary>
        [JsonPropertyName("profileProperty")]
        public ProfileProperty ProfileProperty { get; set; }

        /// <summary>
        /// The range of allowed values for the property
        /// </summary>
        [JsonPropertyName("range")]
        public Range Range { get; set; }

        /// <summary>
        /// The provisioned amount of decimals that the UI will display
        /// </summary>
        [JsonPropertyName("displayPrecision")]
        public double? DisplayPrecision { get; set; }
    }
}
