using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// Structure that stores a units string in token form.
    /// </summary>
    public class UnitsToken
    {
        /// <summary>
        /// The name of the unit. e.g "m" for meters.
        /// </summary>
        [JsonPropertyName("unitName")]
        public string UnitName { get; set; } = "";

        /// <summary>
        /// The power that the unit is to be taken to. e.g "m^2" for squared.
        /// </summary>
        [JsonPropertyName("power")]
        public double Power { get; set; } = 1;

        /// <summary>
        /// Create default units token
        /// </summary>
        public UnitsToken()
        {

        }

        /// <summary>
        /// Create a units token.
        /// </summary>
        /// <param name="unitName">The name of the associated unit. e.g "m" for meters.</param>
        /// <param name="power">The power that the unit is to be taken to. e.g "m^2" for squared.</param>
        public UnitsToken(string unitName, double power)
        {
            // Null, empty or whitespace names keep the empty default, so UnitName is never null.
            if (!string.IsNullOrWhiteSpace(unitName))
            {
                UnitName = unitName;
            }

            // The power is always taken, even when the name was rejected.
            Power = power;
        }
    }
}
