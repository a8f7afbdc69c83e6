/*
 * Sets the half-inch shell's bounds to 1–5, so 200 mm, about 8.0 inches, returns "5".
 */
using Dratavo.IoT.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.IoT.SemanticEngine.Conversions.Converters.RangeClamps
{
  internal class MmToHalfInchRange1To5 : MmToHalfInchRangeShell
  {
    public MmToHalfInchRange1To5(string name) : base(name)
    {
      MinBound = 1;
      MaxBound = 5;
    }
  }
}
