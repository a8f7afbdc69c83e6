using Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.RangeClamps
{
    /// <summary>
    /// Converter to convert from Mm to Inch and
    /// range bound between 1 and 10
    /// </summary>
    internal class MmToInchRange1To10 : MmToInchRangeShell
    {
        /// <summary>
        /// Constructor to instantiate <see cref="MmToInchRange1To10"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public MmToInchRange1To10(string name) : base(name)
        {
            // The whole-inch result is limited to 1 through 10. For example, 5 mm rounds to 0 and
            // is raised to 1.
            MinBound = 1;
            MaxBound = 10;
        }
    }
}
