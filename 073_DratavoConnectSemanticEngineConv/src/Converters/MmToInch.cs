/*
 * Converts millimetres to inches rounded to one decimal place. MmToDots reuses it to turn dots per
 * inch into dots per millimetre.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
  internal class MmToInch : Converter
  {
    public MmToInch(string name) :
      base(name)
    {
    }

    public override object Execute(string[] args)
    {
      if (args == null || args.Length == 0)
        return null;

      if (!Single.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
        return null;

      // 25.4 becomes 1.0, which prints as "1", and 10 becomes "0.4".
      return Math.Round(0.0393700787401570*val, 1, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
    }
  }
}
