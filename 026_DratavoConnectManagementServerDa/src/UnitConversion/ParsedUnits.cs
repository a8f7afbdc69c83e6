using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// Used as an intermediary unit step in the conversion process
    /// </summary>
    public class ParsedUnits
    {
        /// <summary>
        /// Parsed tokens of the unit parts that compose the input units
        /// </summary>
        [JsonPropertyName("unitTokens")]
        public List<UnitsToken> UnitsTokens { get; set; } = new List<UnitsToken>();

        /// <summary>
        /// Any number that may appear as part of the input units that stands alone, without a unit attached
        /// </summary>
        [JsonPropertyName("multiplier")]
        public double Multiplier { get; set; } = 1;

        /// <summary>
        /// Keeps the defaults: multiplier 1 and an empty token list.
        /// </summary>
        public ParsedUnits()
        {
        }

        /// <summary>
        /// A null argument keeps the default, so a missing multiplier means 1 and a missing list
        /// means empty. A supplied list is stored by reference.
        /// </summary>
        public ParsedUnits(double? multiplier, List<UnitsToken> unitsTokens)
        {
            if (multiplier != null)
            {
                Multiplier = multiplier.Value;
            }

            if (unitsTokens != null)
            {
                UnitsTokens = unitsTokens;
            }
        }
    }
}
