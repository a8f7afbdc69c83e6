/*
 * Adds 273.15 to a Celsius value read from the first argument; null, empty or unparseable input
 * gives null.
 */
using System.Globalization;

namespace Dratavo.IoT.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Input is parsed and output written invariantly. For example 25 becomes
    /// "298.15".
    /// </summary>
    class CelsiusToKelvin : Converter
    {
        public CelsiusToKelvin(string name) : base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return null;
            }

            float temp;
            // AllowThousands lets "1,000" parse as 1000, and under the invariant culture a comma
            // is never a decimal separator.
            if (!float.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temp))
            {
                return null;
            }

            // 273.15 is a double, so the sum is computed and printed as a double.
            return (temp + 273.15).ToString(CultureInfo.InvariantCulture); ;
        }
    }
}
