/*
 * Converts millimetres to hundredths of an inch, rounded to a whole number with halves away from
 * zero; bad or missing input yields null.
 */
using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
  internal class MmToHundredthOfInch : Converter
  {
    public MmToHundredthOfInch(string name) : base(name)
    {
    }

    public override object Execute(string[] args)
    {
      if (args == null || args.Length == 0)
        return null;

      if (!Single.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
        return null;

      // For example, 25.4 gives "100", and 10 gives 39.37, which becomes "39".
      var convertedval = Math.Round((3.9370078740157*val), 0, MidpointRounding.AwayFromZero);

      return convertedval.ToString(CultureInfo.InvariantCulture);
    }
  }
}
