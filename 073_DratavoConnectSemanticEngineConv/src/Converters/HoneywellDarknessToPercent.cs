/*
 * Scales a Honeywell darkness integer from 0–30 up to 0–100, rounding halves away from zero, and
 * returns the result as an invariant-culture string.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
  internal class HoneywellDarknessToPercent : Converter
  {
    public HoneywellDarknessToPercent(string name) :
      base(name)
    {
    }

    public override object Execute(string[] args)
    {
      if (args == null || args.Length < 2)
        return null;
      if (!int.TryParse(args[0], out int val))
        return null;
      // val*100 is computed in integer math before the double division, so 15 gives "50" and 1
      // gives "3".
      return (Math.Round(((val * 100) / 30.0), 0, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
    }

  }
}
