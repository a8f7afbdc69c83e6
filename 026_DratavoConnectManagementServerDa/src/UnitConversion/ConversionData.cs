using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// A singular conversion data for a unit
    /// </summary>
    public class ConversionData
    {
        /// <summary>
        /// Parameterless constructor for System.Text.Json deserialization.
        /// </summary>
        public ConversionData()
        {
        }

        /// <summary>
        /// Arguments are stored as given. The list is held by reference, so later changes to the
        /// caller's list show here.
        /// </summary>
        public ConversionData(UnitConversionFactor unitConversionFactor, Dimension dimension, List<UnitsToken> unconvertibleUnits)
        {
            UnitConversionFactor = unitConversionFactor;
            Dimension = dimension;
            UnconvertibleUnits = unconvertibleUnits;
        }

        /// <summary>
        /// The unit conversion factor to convert to a base SI unit's stored value
        /// </summary>
        [JsonPropertyName("unitConversionFactor")]
        public UnitConversionFactor UnitConversionFactor { get; set; }

        /// <summary>
        /// The selected units' dimension information
        /// </summary>
        [JsonPropertyName("dimension")]
        public Dimension Dimension { get; set; }

        /// <summary>
        /// Units that were ignored during a dimensional analysis calculation
        /// </summary>
        [JsonPropertyName("unconvertibleUnits")]
        public List<UnitsToken> UnconvertibleUnits { get; set; }
    }
}
