/*
 * Subtracts 273.15 from a Kelvin reading and formats the result with at most two decimals,
 * dropping trailing zeros.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
  internal class KelvinToCelsius : Converter
  {
    public KelvinToCelsius(string name) :
      base(name)
    {
    }

    public override object Execute(string[] args)
    {
      if (args == null || args.Length == 0)
        return null;

      if (!float.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
        return null;

      // With the "0.##" format, 300 becomes "26.85" and 310 becomes "36.85".
      return (val - 273.15).ToString("0.##", CultureInfo.InvariantCulture);
    }
  }
}
