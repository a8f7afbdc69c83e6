/*
 * Converts a length in dots to millimetres by dividing the dot count by the dots-per-inch rate and
 * handing the inch value, as invariant text, to InchToMm, whose result is returned unchanged.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    class DotsPerInchToMm : Converter
    {
        public DotsPerInchToMm(string name) : base(name)
        {
        }

        /// <summary>
        /// args[0] and args[1] are parsed invariantly. The quotient is passed on as invariant text
        /// to InchToMm.
        /// </summary>
        public override object Execute(string[] args)
        {
            // Both the count and the rate are required; missing or unparsable arguments give null.
            if (args == null || args.Length < 2)
            {
                return null;
            }

            float dots;
            if (!float.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dots))
            {
                return null;
            }

            float dotsPerInch;
            if (!float.TryParse(args[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dotsPerInch))
            {
                return null;
            }

            var InchToMm = new InchToMm("InchToMm");

            // For example, 600 dots at 300 dpi gives "2" inches; a rate of 0 gives float infinity
            // or NaN text.
            var imgLength = new string[] { (dots / dotsPerInch).ToString(CultureInfo.InvariantCulture) };

            return InchToMm.Execute(imgLength);
        }
    }
}
