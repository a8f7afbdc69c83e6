/*
 * Turns mireds back into Kelvin by dividing one million by the integer input and rounding to a
 * whole number.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
  internal class MiredToKelvin : Converter
  {
    public MiredToKelvin(string name) :
      base(name)
    {
    }

    public override object Execute(string[] args)
    {
      if (args == null || args.Length == 0)
        return null;

      if (!int.TryParse(args[0], out int val))
        return null;

      // The division is in decimal: 370 gives "2703", while an input of 0 throws
      // DivideByZeroException.
      return (Math.Round((decimal) 1000000/val, 0, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
    }

  }
}
