/*
 * Bounds the whole-inch shell to 1–12, so 400 mm rounds to 16 inches and returns "12".
 */
using Dratavo.IoT.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.IoT.SemanticEngine.Conversions.Converters.RangeClamps
{
  internal class MmToInchRange1To12 : MmToInchRangeShell
  {
    public MmToInchRange1To12(string name) : base(name)
    {
      MinBound = 1;
      MaxBound = 12;
    }
  }
}
