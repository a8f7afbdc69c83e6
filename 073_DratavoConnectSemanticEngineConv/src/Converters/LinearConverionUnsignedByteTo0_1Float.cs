using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts 0-255 scale to a decimal 0-1 scales
    // Error range is greater than 0.1 but was measured empirical at red=(((R * 254) + 16065) / 65535) - 0.001 & green =(((G * 254) + 511) / 65535) - 0.0035 & blue =(((B * 254) + 8288) / 65535) - 0.00252
    /// </summary>
    internal class LinearConverionUnsignedByteTo0_1Float : Converter
    {
        /// <summary>
        /// Divides an integer by 255 and rounds to two decimals; nothing clamps the input to 0 to
        /// 255.
        /// </summary>
        public LinearConverionUnsignedByteTo0_1Float(string name) :
            base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            if (!int.TryParse(args[0], out int val))
                return null;

            // For example 128 gives 0.5 and 255 gives 1.
            return (Math.Round((double)(val / 255f), 2)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
