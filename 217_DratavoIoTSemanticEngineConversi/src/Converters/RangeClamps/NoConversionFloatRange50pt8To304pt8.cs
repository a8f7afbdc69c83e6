/*
 * Configures a NoConversionFloatRangeShell with float bounds 50.8 and 304.8, stored as the nearest
 * float values, and passes the name to the base.
 */
namespace Dratavo.IoT.SemanticEngine.Conversions.Converters.RangeClamps;

using Dratavo.IoT.SemanticEngine.Conversions.Converters.Shells;

internal class NoConversionFloatRange50pt8To304pt8 : NoConversionFloatRangeShell
{
    public NoConversionFloatRange50pt8To304pt8(string name) : base(name)
    {
        MinBound = 50.8f;
        MaxBound = 304.8f;
    }
}
