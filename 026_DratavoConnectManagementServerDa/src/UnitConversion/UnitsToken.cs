using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// Breaks input unit down into tokens for easier parsing and readability of calculations
    /// </summary>
    public class UnitsToken
    {
        /// <summary>
        /// The name of the unit token
        /// </summary>
        [JsonPropertyName("unitName")]
        public string UnitName { get; set; } = "";

        /// <summary>
        /// Any degree that may appear as part of the inputted unit
        /// </summary>
        [JsonPropertyName("power")]
        public double Power { get; set; } = 1;

        /// <summary>
        /// Keeps the defaults: an empty unit name and power 1.
        /// </summary>
        public UnitsToken()
        {
        }

        public UnitsToken(string unitName, double power)
        {
            // A null, empty or whitespace name leaves UnitName as the empty string, so it is never
            // null from this constructor.
            if (!string.IsNullOrWhiteSpace(unitName))
            {
                UnitName = unitName;
            }

            Power = power;
        }
    }
}
