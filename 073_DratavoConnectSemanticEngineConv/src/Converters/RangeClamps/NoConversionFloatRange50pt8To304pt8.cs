using Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.RangeClamps
{
    /// <summary>
    /// Converter that makes sure that the float passed
    /// in is range bound by 50.8 and 304.8
    /// </summary>
    internal class NoConversionFloatRange50pt8To304pt8 : NoConversionFloatRangeShell
    {
        /// <summary>
        /// Constructor to instantiate <see cref="NoConversionFloatRange50pt8To304pt8"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public NoConversionFloatRange50pt8To304pt8(string name) : base(name)
        {
            // These bounds equal exactly 2 and 12 inches in millimetres, so the input is kept
            // between those sizes.
            MinBound = 50.8f;
            MaxBound = 304.8f;
        }
    }
}
