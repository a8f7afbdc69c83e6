using Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.RangeClamps
{
    /// <summary>
    /// Converter to convert from Mm to Inch and
    /// range bound between 2 and 6
    /// </summary>
    internal class MmToInchRange2To6 : MmToInchRangeShell
    {
        /// <summary>
        /// Constructor to instantiate <see cref="MmToInchRange2To6"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public MmToInchRange2To6(string name) : base(name)
        {
            // The whole-inch result is limited to 2 through 6. For example, 25 mm rounds to 1 and
            // is raised to 2.
            MinBound = 2;
            MaxBound = 6;
        }
    }
}
