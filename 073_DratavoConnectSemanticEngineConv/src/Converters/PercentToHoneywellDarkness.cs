/*
 * Scales a percentage to the 0–30 Honeywell darkness range and returns the whole number as an
 * invariant string.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
  internal class PercentToHoneywellDarkness : Converter
  {
    public PercentToHoneywellDarkness(string name) :
      base(name)
    {
    }

    public override object Execute(string[] args)
    {
      if (args == null || args.Length == 0)
        return null;
      if (!int.TryParse(args[0], out int val))
        return null;
      // For example, 50 gives 15, and 5 gives 1.5, which rounds away from zero to 2.
      return ((int)Math.Round((30*val)/100.0, 0, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
    }
  }
}
