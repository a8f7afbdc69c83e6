using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// Class to store information for a unit of measure.
    /// </summary>
    public class UnitDefinition
    {
        /// <summary>
        /// Create default unit definition
        /// </summary>
        public UnitDefinition()
        {

        }

        /// <summary>
        /// Create a unit definition
        /// </summary>
        /// <param name="unitConversionFactor">The conversion factor to convert from one unit of measure to another.</param>
        /// <param name="dimension">The dimension of the conversion factor is used to determine if it is possible to
        /// convert between two unit of measures.</param>
        /// <param name="metric">The unit to use for metric calculations</param>
        /// <param name="imperial">The unit to use for imperial calculations</param>
        public UnitDefinition(UnitConversionFactor unitConversionFactor, Dimension dimension, string metric, string imperial)
        {
            // Pairs a conversion factor and dimension with its metric and imperial counterpart
            // names.
            Dimension = dimension;
            Imperial = imperial;
            Metric = metric;
            UnitConversionFactor = unitConversionFactor;
        }

        /// <summary>
        /// The factor used to convert between two units of measure.
        /// </summary>
        [JsonPropertyName("unitConversionFactor")]
        public UnitConversionFactor UnitConversionFactor { get; set; }

        /// <summary>
        /// The dimension of the conversion factor is used to determine if it is possible to convert between two unit of measures.
        /// </summary>
        [JsonPropertyName("dimension")]
        public Dimension Dimension { get; set; }

        /// <summary>
        /// The unit to use for metric calculations.
        /// </summary>
        [JsonPropertyName("metric")]
        public string Metric { get; set; }

        /// <summary>
        /// The unit to use for imperial calculations.
        /// </summary>
        [JsonPropertyName("imperial")]
        public string Imperial { get; set; }

        /// <summary>
        /// Get the equivalent unit in the other system.
        /// </summary>
        /// <param name="measurementSystem">The system to convert into.</param>
        /// <returns>The unit in that system</returns>
        public string GetOtherSystemEquivalent(MeasurementSystem measurementSystem)
        {
            // Any system other than Imperial falls back to the metric unit.
            if(measurementSystem == MeasurementSystem.Imperial)
            {
                return Imperial;
            }

            return Metric;
        }

    }
}
