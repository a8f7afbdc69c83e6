/*
 * Converts a colour temperature in Kelvin to mireds, which is one million divided by the value,
 * rounded to a whole number.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
  internal class KelvinToMired : Converter
  {
    public KelvinToMired(string name) :
      base(name)
    {
    }

    public override object Execute(string[] args)
    {
      if (args == null || args.Length == 0)
        return null;

      if (!float.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
        return null;

      // The division is in float: 2700 gives 370.37, returned as "370". An input of zero divides
      // to "Infinity" rather than throwing.
      return (Math.Round((1000000.0f/val), 0, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
    }

  }
}
