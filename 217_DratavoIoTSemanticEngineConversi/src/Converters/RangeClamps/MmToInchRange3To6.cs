/*
 * Configures an MmToInchRangeShell with MinBound 3 and MaxBound 6, and passes the converter name
 * to the base.
 */
namespace Dratavo.IoT.SemanticEngine.Conversions.Converters.RangeClamps;

using Dratavo.IoT.SemanticEngine.Conversions.Converters.Shells;

internal class MmToInchRange3To6 : MmToInchRangeShell
{
    public MmToInchRange3To6(string name) : base(name)
    {
        MinBound = 3;
        MaxBound = 6;
    }
}
