using Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.RangeClamps
{
    /// <summary>
    /// Converter that makes sure that the float passed
    /// in is range bound by 38.1 and 152.4
    /// </summary>
    internal class NoConversionFloatRange38pt1To152pt4 : NoConversionFloatRangeShell
    {
        /// <summary>
        /// Constructor to instantiate <see cref="NoConversionFloatRange38pt1To152pt4"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public NoConversionFloatRange38pt1To152pt4(string name) : base(name)
        {
            // These bounds equal exactly 1.5 and 6 inches in millimetres, so the input is kept
            // between those sizes.
            MinBound = 38.1f;
            MaxBound = 152.4f;
        }
    }
}
