using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts 0-1 float scale into a 0-255 scale
    // Error range is greater than 0.1 but was measured empirical at red=(((R * 254) + 16065) / 65535) - 0.001 & green =(((G * 254) + 511) / 65535) - 0.0035 & blue =(((B * 254) + 8288) / 65535) - 0.00252
    /// </summary>
    internal class LinearConversiont0_1FloatToUnsignedByte : Converter
    {
        /// <summary>
        /// Multiplies a float by 255 and rounds to an integer; nothing clamps the input to 0 to 1.
        /// </summary>
        public LinearConversiont0_1FloatToUnsignedByte(string name) :
            base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;
            if (!float.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
                return null;
            // Math.Round here uses banker's rounding by default; 0.5 gives 127.5, rounded to 128.
            return ((int)Math.Round((val * 255))).ToString(CultureInfo.InvariantCulture);
        }
    }
}
