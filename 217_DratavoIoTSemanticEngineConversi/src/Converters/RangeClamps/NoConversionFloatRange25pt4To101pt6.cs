/*
 * Configures a NoConversionFloatRangeShell with float bounds 25.4 and 101.6, stored as the nearest
 * float values, and passes the name to the base.
 */
namespace Dratavo.IoT.SemanticEngine.Conversions.Converters.RangeClamps;

using Dratavo.IoT.SemanticEngine.Conversions.Converters.Shells;

internal class NoConversionFloatRange25pt4To101pt6 : NoConversionFloatRangeShell
{
    public NoConversionFloatRange25pt4To101pt6(string name) : base(name)
    {
        MinBound = 25.4f;
        MaxBound = 101.6f;
    }
}
