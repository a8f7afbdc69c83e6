/*
 * Parses a float and returns it unchanged when it lies within MinBound–MaxBound; otherwise it
 * returns the nearer bound.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Dratavo.IoT.SemanticEngine.Conversions.Converters.Shells
{
  /// <summary>
  /// Converter class that returns the supplied float value without any conversion for a set range
  /// </summary>
  internal class NoConversionFloatRangeShell : Converter
  {
    /// <summary>
    /// Both bounds default to 0, so an instance created without setting them maps every input to
    /// "0".
    /// </summary>
    protected float MinBound { get; set; }
    protected float MaxBound { get; set; }

    public NoConversionFloatRangeShell(string name): base(name)
    {
    }

    public override object Execute(string[] args)
    {
      if (args == null || args.Length == 0)
        return null;

      if (!float.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
        return null;

      // "NaN" parses as a float but fails this comparison, so it becomes MinBound.
      val = (val >= MinBound) ?
              val :
              MinBound;
      val = (val <= MaxBound) ?
              val :
              MaxBound;

      return val.ToString(CultureInfo.InvariantCulture);
    }
  }
}
