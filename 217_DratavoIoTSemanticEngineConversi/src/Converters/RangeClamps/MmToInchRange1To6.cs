/*
 * Configures an MmToInchRangeShell with MinBound 1 and MaxBound 6, and passes the converter name
 * to the base.
 */
namespace Dratavo.IoT.SemanticEngine.Conversions.Converters.RangeClamps;

using Dratavo.IoT.SemanticEngine.Conversions.Converters.Shells;

internal class MmToInchRange1To6 : MmToInchRangeShell
{
    public MmToInchRange1To6(string name) : base(name)
    {
        MinBound = 1;
        MaxBound = 6;
    }
}
