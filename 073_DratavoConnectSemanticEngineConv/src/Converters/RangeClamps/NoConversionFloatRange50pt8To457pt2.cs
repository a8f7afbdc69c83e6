using Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.RangeClamps
{
    /// <summary>
    /// Converter that makes sure that the float passed
    /// in is range bound by 50.8 and 457.2
    /// </summary>
    internal class NoConversionFloatRange50pt8To457pt2 : NoConversionFloatRangeShell
    {
        /// <summary>
        /// Constructor to instantiate <see cref="NoConversionFloatRange50pt8To457pt2"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public NoConversionFloatRange50pt8To457pt2(string name) : base(name)
        {
            // These bounds equal exactly 2 and 18 inches in millimetres, so the input is kept
            // between those sizes.
            MinBound = 50.8f;
            MaxBound = 457.2f;
        }
    }
}
