/*
 * Bounds the whole-inch shell to 1–10, so 300 mm rounds to 12 inches and returns "10".
 */
using Dratavo.IoT.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.IoT.SemanticEngine.Conversions.Converters.RangeClamps
{
  internal class MmToInchRange1To10 : MmToInchRangeShell
  {
    public MmToInchRange1To10(string name) : base(name)
    {
      MinBound = 1;
      MaxBound = 10;
    }
  }
}
