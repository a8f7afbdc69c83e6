using Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.RangeClamps
{
    /// <summary>
    /// Converter to convert from Mm to Inch and
    /// range bound between 1 and 6
    /// </summary>
    internal class MmToInchRange1To6 : MmToInchRangeShell
    {
        /// <summary>
        /// Constructor to instantiate <see cref="MmToInchRange1To6"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public MmToInchRange1To6(string name) : base(name)
        {
            // The whole-inch result is limited to 1 through 6. For example, 200 mm is about 7.9 in
            // and becomes 6.
            MinBound = 1;
            MaxBound = 6;
        }
    }
}
