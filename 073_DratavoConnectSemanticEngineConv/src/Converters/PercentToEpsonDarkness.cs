/*
 * Maps a darkness percentage onto a scale in steps of five. It returns a boxed int rather than a
 * string.
 */
using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts from percentage to epson darkness
    /// </summary>
    internal class PercentToEpsonDarkness : Converter
    {
        public PercentToEpsonDarkness(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            if (!Int32.TryParse(args[0], out int val))
                return null;

            // The scale maps 1 to 70 and 100 to 130. For 50 the value is 99.7/5 ≈ 19.94, which
            // rounds to 20 and so gives 100.
            return ((int)Math.Round((((val-1) * (20 / 33.0)) + 70)/5, 0, MidpointRounding.AwayFromZero))*5;
        }

    }
}
