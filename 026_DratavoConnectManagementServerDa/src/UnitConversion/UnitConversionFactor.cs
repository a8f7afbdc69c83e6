using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// The conversion factor of a unit
    /// </summary>
    public class UnitConversionFactor
    {
        /// <summary>
        /// The multiplier part of a conversion to convert an amount of a unit to its base SI unit's value
        /// </summary>
        [JsonPropertyName("multiplier")]
        public double Multiplier { get; set; } = 1;

        /// <summary>
        /// Defaults to multiplier 1 and offset 0, the identity conversion.
        /// </summary>
        public UnitConversionFactor()
        {
            // Parameterless constructor used for deserialization
        }

        /// <summary>
        /// The conversion applied is base = value * Multiplier + Offset.
        /// </summary>
        public UnitConversionFactor(double multiplier, double offset)
        {
            Multiplier = multiplier;
            Offset = offset;
        }

        /// <summary>
        /// The offset part of a conversion to convert an amount of a unit to its base SI unit's value
        /// </summary>
        [JsonPropertyName("offset")]
        public double Offset { get; set; }

        /// <summary>
        /// Combines the calling conversion factor with the parameter conversion factor.
        /// </summary>
        /// <param name="combineFactor">The conversion factor that will be combined with the calling conversion factor.</param>
        /// <returns>The combined conversion factor of the calling conversion factor and the parameter conversion factor.</returns>
        public UnitConversionFactor Combine(UnitConversionFactor combineFactor)
        {
            // Multipliers multiply and the result's offset is always 0, so offsets of both
            // operands are dropped. For example, (2, 5) combined with (3, 7) gives (6, 0).
            return new UnitConversionFactor(Multiplier * combineFactor.Multiplier, 0);
        }

        /// <summary>
        /// Gives a power to the calling conversion factor.
        /// </summary>
        /// <param name="power">The power given to the calling conversion factor.</param>
        /// <returns>The calling conversion factor raised to a power.</returns>
        public UnitConversionFactor Power(double power)
        {
            // Allow for a power of one without applying the conditional logic PEMDAS
            if (power == 1)
            {
                // Only a power of exactly 1 keeps the offset.
                return new UnitConversionFactor(Multiplier, Offset);
            }

            // The offset is dropped for any other power. For example, multiplier 0.01 to the power
            // 2 gives 0.0001. A zero multiplier stays 0, because Math.Pow(0, -1) would give
            // infinity.
            return new UnitConversionFactor(Multiplier == 0 ? 0 : Math.Pow(Multiplier, power), 0);
        }

        /// <summary>
        /// Produces the inverse of the calling conversion factor.
        /// </summary>
        /// <returns>The inverse conversion factor of the calling conversion factor.</returns>
        public UnitConversionFactor Invert()
        {
            // Solves base = value * m + o for value: value = base / m - o / m. For example, (1.8,
            // 32) inverts to about (0.5556, -17.78). Multiplier must be nonzero; double division
            // by 0 gives infinities or NaN instead of throwing.
            return new UnitConversionFactor(1 / Multiplier, -Offset / Multiplier);
        }
    }
}
