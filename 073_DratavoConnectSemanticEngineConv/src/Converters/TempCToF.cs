/*
 * Converts Celsius text to Fahrenheit with F = C × 1.8 + 32, formatted with the invariant culture;
 * empty or unparsable input yields null.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts Celsius to Fahrenheit, rounded to two decimals.
    /// </summary>
    internal class TempCtoF : Converter
    {
        public TempCtoF(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            // With AllowThousands under the invariant culture, a comma is read as a group
            // separator, never a decimal point, so "1,000" is one thousand.
            if (!Single.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
                return null;

            // For example 100 gives 212 and 37 gives 98.6.
            return (Math.Round(((val * 1.8) + 32), 2, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        }


    }
}
