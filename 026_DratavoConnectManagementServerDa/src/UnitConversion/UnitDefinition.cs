using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// A singular unit definition
    /// </summary>
    public class UnitDefinition
    {
        /// <summary>
        /// Parameterless constructor for System.Text.Json deserialization.
        /// </summary>
        public UnitDefinition()
        {
            // Deserializing constructor
        }

        /// <summary>
        /// Parameter order differs from the order of assignment, and metric comes before imperial.
        /// </summary>
        public UnitDefinition(UnitConversionFactor unitConversionFactor, Dimension dimension, string metric, string imperial)
        {
            Dimension = dimension;
            Imperial = imperial;
            Metric = metric;
            UnitConversionFactor = unitConversionFactor;
        }

        /// <summary>
        /// The conversion factor of the given unit
        /// </summary>
        [JsonPropertyName("unitConversionFactor")]
        public UnitConversionFactor UnitConversionFactor { get; set; }

        /// <summary>
        /// The dimension of the given unit
        /// </summary>
        [JsonPropertyName("dimension")]
        public Dimension Dimension { get; set; }

        /// <summary>
        /// The metric representation of the unit
        /// </summary>
        [JsonPropertyName("metric")]
        public string Metric { get; set; }

        /// <summary>
        /// The imperial representation of the unit
        /// </summary>
        [JsonPropertyName("imperial")]
        public string Imperial { get; set; }

        /// <summary>
        /// Provides this unit's equivalent unit name in the provided measurement system
        /// </summary>
        public string GetOtherSystemEquivalent(MeasurementSystem measurementSystem)
        {
            // Only Imperial returns the imperial name. Every other measurement system value falls
            // through to Metric.
            if (measurementSystem == MeasurementSystem.Imperial)
            {
                return Imperial;
            }
            else
            {
                return Metric;
            }
        }
    }
}
