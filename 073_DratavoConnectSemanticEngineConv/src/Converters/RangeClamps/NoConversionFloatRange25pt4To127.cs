using Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.RangeClamps
{
    /// <summary>
    /// Converter that makes sure that the float passed
    /// in is range bound by 25.4 and 127
    /// </summary>
    internal class NoConversionFloatRange25pt4To127 : NoConversionFloatRangeShell
    {
        /// <summary>
        /// Constructor to instantiate <see cref="NoConversionFloatRange25pt4To127"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public NoConversionFloatRange25pt4To127(string name) : base(name)
        {
            // These bounds equal exactly 1 and 5 inches in millimetres, so the input is kept
            // between those sizes.
            MinBound = 25.4f;
            MaxBound = 127f;
        }
    }
}
