/*
 * Converts millimetres to tenths of an inch as a whole number, rounding halves away from zero, or
 * returns null for unparseable input.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
  internal class MmToTenthOfInch : Converter
  {
    public MmToTenthOfInch(string name) :
      base(name)
    {
    }

    public override object Execute(string[] args)
    {
      if (args == null || args.Length == 0)
        return null;

      if (!Single.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
        return null;

      // For example, 25.4 gives "10", and 10 gives 3.937, which becomes "4".
      return Math.Round((0.393700787401570*val), 0, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
    }
  }
}
