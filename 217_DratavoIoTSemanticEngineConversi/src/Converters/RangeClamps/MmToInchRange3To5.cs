/*
 * Configures an MmToInchRangeShell with MinBound 3 and MaxBound 5, and passes the converter name
 * to the base.
 */
namespace Dratavo.IoT.SemanticEngine.Conversions.Converters.RangeClamps;

using Dratavo.IoT.SemanticEngine.Conversions.Converters.Shells;

internal class MmToInchRange3To5 : MmToInchRangeShell
{
    public MmToInchRange3To5(string name) : base(name)
    {
        MinBound = 3;
        MaxBound = 5;
    }
}
