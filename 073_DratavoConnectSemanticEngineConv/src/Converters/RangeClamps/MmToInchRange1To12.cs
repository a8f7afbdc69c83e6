using Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.RangeClamps
{
    /// <summary>
    /// Converter to convert from Mm to Inch and
    /// range bound between 1 and 12
    /// </summary>
    internal class MmToInchRange1To12 : MmToInchRangeShell
    {
        /// <summary>
        /// Constructor to instantiate <see cref="MmToInchRange1To12"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public MmToInchRange1To12(string name) : base(name)
        {
            // The whole-inch result is limited to 1 through 12. For example, 400 mm is about 15.7
            // in and becomes 12.
            MinBound = 1;
            MaxBound = 12;
        }
    }
}
