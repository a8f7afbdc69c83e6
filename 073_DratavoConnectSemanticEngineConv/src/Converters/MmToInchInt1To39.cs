using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
  /// <summary>
  /// Converts millimeters to inches in integer form, rounded to nearest integer and clamped to the range [1, 39].
  /// </summary>
  public class MmToInchInt1To39 : Converter
  {
    public MmToInchInt1To39(string name) : base(name)
    {
    }

    public override object Execute(string[] args)
    {
      if (args == null || args.Length == 0)
        return null;

      // Unlike the other length converters, this parse is culture-invariant, so a comma decimal
      // separator does not parse as a decimal point.
      if (!double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double mm))
        return null;

      // 38.1 mm is 1.5 inches and rounds away from zero to 2.
      int inches = (int)Math.Round(mm/25.4, 0, MidpointRounding.AwayFromZero);

      // Zero or tiny inputs become 1; anything past 39 inches becomes 39.
      int clamped = Math.Clamp(inches, 1, 39);

      return clamped.ToString(CultureInfo.InvariantCulture);
    }
  }
}
