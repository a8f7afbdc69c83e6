/*
 * Configures a NoConversionFloatRangeShell with float bounds 38.1 and 152.4, stored as the nearest
 * float values, and passes the name to the base.
 */
namespace Dratavo.IoT.SemanticEngine.Conversions.Converters.RangeClamps;

using Dratavo.IoT.SemanticEngine.Conversions.Converters.Shells;

internal class NoConversionFloatRange38pt1To152pt4 : NoConversionFloatRangeShell
{
    public NoConversionFloatRange38pt1To152pt4(string name) : base(name)
    {
        MinBound = 38.1f;
        MaxBound = 152.4f;
    }
}
