using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts a 16-bit integer 0-65535 scale to a decimal 0-1 scales
    // Error range is greater than 0.1 but was measured empirical at red=(((R * 254) + 16065) / 65535) - 0.001 & green =(((G * 254) + 511) / 65535) - 0.0035 & blue =(((B * 254) + 8288) / 65535) - 0.00252
    /// </summary>
    internal class LinearConversionUnsignedShortTo0_1Float : Converter
    {
        /// <summary>
        /// Divides an integer by 65535 and rounds to six decimals; nothing clamps the input range.
        /// </summary>
        public LinearConversionUnsignedShortTo0_1Float(string name) :
            base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;
            if (!int.TryParse(args[0], out var val))
                return null;
            // For example 32768 gives 0.500008 and 65535 gives 1.
            return Math.Round((double)(val/65535f), 6).ToString(CultureInfo.InvariantCulture);
        }
    }
}
