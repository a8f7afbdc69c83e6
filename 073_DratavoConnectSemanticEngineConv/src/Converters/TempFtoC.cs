/*
 * Converts Fahrenheit text to Celsius, the inverse of TempCtoF, using 0.55555555555 as 5/9 and
 * rounding away from zero to two decimals.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts Fahrenheit to Celsius, rounded to two decimals.
    /// </summary>
    internal class TempFtoC : Converter
    {
        public TempFtoC(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            // The value is parsed as a float, so 98.6 arrives as about 98.5999985; the two-decimal
            // rounding still returns 37.
            if (!Single.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
                return null;

            // For example 212 gives 100 and 98.6 gives 37.
            return (Math.Round(((val-32) * 0.55555555555), 2, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
