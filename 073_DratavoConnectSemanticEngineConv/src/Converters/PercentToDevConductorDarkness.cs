/*
 * Maps an integer percentage onto a darkness step of about -5 to +5 with a linear formula; empty,
 * missing or non-integer input yields null.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts from percentage to dev conductor darkness
    /// </summary>
    internal class PercentToDevConductorDarkness : Converter
    {
        public PercentToDevConductorDarkness(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {

            if (args == null || args.Length == 0)
                return null;

            // Decimals such as "50.5" fail to parse and give null; nothing clamps the result, so 0
            // gives -5 and 200 gives 15.
            if (!Int32.TryParse(args[0], out int val))
                return null;
            // 1 gives -5, 50 gives 0 and 100 gives 5.
            return ((int)(Math.Round(((val-1)/9.9) - 5, 0, MidpointRounding.AwayFromZero))).ToString(CultureInfo.InvariantCulture);
        }


    }
}
