using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// Holds a conversion factor to be used to convert units and a dimension to check that that the conversion is appropriate.
    /// </summary>
    public class ConversionData
    {
        /// <summary>
        /// Create default conversion data
        /// </summary>
        public ConversionData()
        {

        }

        /// <summary>
        /// Create conversion data
        /// </summary>
        /// <param name="unitConversionFactor">The conversion factor to convert from one unit of measure to another.</param>
        /// <param name="dimension">The dimension of the conversion factor is used to determine if it is possible to
        /// convert between two unit of measures.</param>
        /// <param name="unconvertibleUnits">Converted value out of the range</param>
        public ConversionData(UnitConversionFactor unitConversionFactor, Dimension dimension, List<UnitsToken> unconvertibleUnits)
        {
            // The list is stored as given, not copied, so later changes by the caller show here.
            UnitConversionFactor = unitConversionFactor;
            Dimension = dimension;
            UnconvertibleUnits = unconvertibleUnits;
        }

        /// <summary>
        /// The factor used to convert between two units of measure.
        /// </summary>
        [JsonPropertyName("unitConversionFactor")]
        public UnitConversionFactor UnitConversionFactor { get; set; }

        /// <summary>
        /// Storage for the dimension of the unit of measure.
        /// </summary>
        [JsonPropertyName("dimension")]
        public Dimension Dimension { get; set; }

        
        /// <summary>
        /// Tokens that could not be converted; may be null when the parameterless constructor is
        /// used.
        /// </summary>
        [JsonPropertyName("unconvertibleUnits")]
        public List<UnitsToken> UnconvertibleUnits { get; set; }

    }
}
