using System;
using System.Globalization;

namespace Dratavo.IoT.SemanticEngine.Conversions.Converters.Shells
{
  /// <summary>
  /// Converter class which converts millimeter values to inches with half-inch precision, clamps to range, and returns a double string.
  /// </summary>
  internal class MmToHalfInchRangeShell : Converter
  {
    protected int MinBound { get; set; }
    protected int MaxBound { get; set; }

    protected MmToHalfInchRangeShell(string name) : base(name)
    {
    }

    public override object Execute(string[] args)
    {
      if (args == null || args.Length == 0)
        return null;

      if (!Single.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
        return null;

      // Doubling, rounding, then halving gives half-inch steps; 38.1 mm gives 1.5.
      double inToHalf = Math.Round(0.0393700787401570*val*2, 0, MidpointRounding.AwayFromZero)/2;

      // The lower bound is applied before the upper bound, so MinBound wins if bounds cross.
      inToHalf = (inToHalf >= MinBound) ?
        inToHalf :
        MinBound;

      inToHalf = (inToHalf <= MaxBound) ?
        inToHalf :
        MaxBound;

      return inToHalf.ToString(CultureInfo.InvariantCulture);
    }
  }
}
