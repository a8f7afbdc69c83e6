/*
 * Parses millimetres, rounds them to whole inches and clamps the result to bounds that each
 * subclass constructor assigns; the range-clamp converters build on it.
 */
using System;
using System.Globalization;

namespace Dratavo.IoT.SemanticEngine.Conversions.Converters.Shells
{
  /// <summary>
  /// Converter class which converts millimeter values to inches, clamps to range, and returns a double string.
  /// </summary>
  internal class MmToInchRangeShell : Converter
  {
    /// <summary>
    /// Both bounds stay 0 until a subclass sets them, and while they are 0 every result is clamped
    /// to 0.
    /// </summary>
    protected int MinBound { get; set; }
    protected int MaxBound { get; set; }

    protected MmToInchRangeShell(string name) : base(name)
    {
    }

    public override object Execute(string[] args)
    {
      if (args == null || args.Length == 0)
        return null;

      if (!Single.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
        return null;

      double inch = Math.Round(0.0393700787401570*val, 0, MidpointRounding.AwayFromZero);

      inch = (inch >= MinBound) ?
        inch :
        MinBound;

      // The upper bound is applied last, so it wins if MinBound exceeds MaxBound.
      inch = (inch <= MaxBound) ?
        inch :
        MaxBound;

      return inch.ToString(CultureInfo.InvariantCulture);
    }
  }
}
