using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// Structure that stores a parsed units string.
    /// </summary>
    public class ParsedUnits
    {
        /// <summary>
        /// The units string in token form.
        /// </summary>
        [JsonPropertyName("unitTokens")]
        public List<UnitsToken> UnitsTokens { get; set; } = new List<UnitsToken>();

        /// <summary>
        /// A multiplier that is associated with a unit of measurement.
        /// </summary>
        [JsonPropertyName("multiplier")]
        public double Multiplier { get; set; } = 1;

        /// <summary>
        /// Create default parsed units
        /// </summary>
        public ParsedUnits()
        {

        }
        /// <summary>
        /// Create parsed units.
        /// </summary>
        /// <param name="multiplier">The multiplier value of a unit.</param>
        /// <param name="unitsTokens">The units string in token form.</param>
        public ParsedUnits(double? multiplier, List<UnitsToken> unitsTokens)
        {
            // A null multiplier keeps the default of 1 rather than 0.
            if (multiplier.HasValue)
            {
                Multiplier = multiplier.Value;
            }

            // A null list keeps the empty default, so UnitsTokens is never null after this
            // constructor.
            if (unitsTokens != null)
            {
                UnitsTokens = unitsTokens;
            }
        }
    }
}
