using System;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.UnitConversion
{
    /// <summary>
    /// Storage for the conversion factor used to convert between two different unit of measures.
    /// </summary>
    public class UnitConversionFactor
    {
        /// <summary>
        /// The multiplier to be used to convert between two units of measurement.
        /// </summary>
        [JsonPropertyName("multiplier")]
        public double Multiplier { get; set; } = 1;

        /// <summary>
        /// Create default units of measures conversion factors.
        /// </summary>
        public UnitConversionFactor()
        {
        }

        /// <summary>
        /// Create unit of measure conversion factors.
        /// </summary>
        /// <param name="multiplier">The conversion multiplier to be used.</param>
        /// <param name="offset">The conversion offset to be used.</param>
        public UnitConversionFactor(double multiplier, double offset)
        {
            // A value converts as value * Multiplier + Offset; e.g. Celsius to Fahrenheit uses 1.8
            // and 32.
            Multiplier = multiplier;
            Offset = offset;
        }

        /// <summary>
        /// The offset to be used to convert between two units of measurement.
        /// </summary>
        [JsonPropertyName("offset")]
        public double Offset { get; set; }

        /// <summary>
        /// Combine two conversion factors e.g Volumetric Flow Rate (L/min) to Volumetric Flow Rate (Gal/min).
        /// </summary>
        /// <param name="combineFactor">Volumetric Flow Rate Factor</param>
        /// <returns>The combined conversion factor.</returns>
        public UnitConversionFactor Combine(UnitConversionFactor combineFactor)
        {
            // Offsets are dropped, since they do not carry through multiplied units; e.g. 2 and 3
            // combine to 6 with offset 0.
            return new UnitConversionFactor(Multiplier * combineFactor.Multiplier, 0);
        }

        /// <summary>
        /// Power of a conversion factor
        /// </summary>
        /// <param name="power">The power of the input.</param>
        /// <returns>Conversion factor to the power of x.</returns>
        public UnitConversionFactor Power(double power)
        {
            // Power 1 keeps the offset, so a plain temperature unit still converts correctly.
            if (power == 1)
            {
                return new UnitConversionFactor(Multiplier, Offset);
            }
            // Any other power drops the offset; e.g. multiplier 10 to power 2 gives 100. A zero
            // multiplier stays 0.
            return new UnitConversionFactor(Multiplier == 0 ? 0 : Math.Pow(Multiplier, power), 0);
        }

        /// <summary>
        /// Invert a conversion factor
        /// </summary>
        /// <returns>The inverse of a conversion factor.</returns>
        public UnitConversionFactor Invert()
        {
            // Reverses value * m + o, giving 1/m and -o/m; e.g. 1.8 and 32 invert to about 0.556
            // and -17.78. A zero multiplier gives infinities.
            return new UnitConversionFactor(1 / Multiplier, -(Offset) / Multiplier);
        }
    }
}
