using Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.RangeClamps
{
    /// <summary>
    /// Converter to convert from Mm to Inch and
    /// range bound between 1 and 8
    /// </summary>
    internal class MmToInchRange1To8 : MmToInchRangeShell
    {
        /// <summary>
        /// Constructor to instantiate <see cref="MmToInchRange1To8"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public MmToInchRange1To8(string name) : base(name)
        {
            // The whole-inch result is limited to 1 through 8. For example, 250 mm is about 9.8 in
            // and becomes 8.
            MinBound = 1;
            MaxBound = 8;
        }
    }
}
