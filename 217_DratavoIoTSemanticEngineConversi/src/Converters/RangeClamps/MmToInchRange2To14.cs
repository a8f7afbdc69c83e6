/*
 * Configures an MmToInchRangeShell with MinBound 2 and MaxBound 14, and passes the converter name
 * to the base.
 */
namespace Dratavo.IoT.SemanticEngine.Conversions.Converters.RangeClamps;

using Dratavo.IoT.SemanticEngine.Conversions.Converters.Shells;

internal class MmToInchRange2To14 : MmToInchRangeShell
{
    public MmToInchRange2To14(string name) : base(name)
    {
        MinBound = 2;
        MaxBound = 14;
    }
}
