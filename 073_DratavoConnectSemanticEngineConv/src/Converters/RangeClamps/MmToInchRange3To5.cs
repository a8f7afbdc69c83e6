using Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.RangeClamps
{
    /// <summary>
    /// Converter to convert from Mm to Inch and
    /// range bound between 3 and 5
    /// </summary>
    internal class MmToInchRange3To5 : MmToInchRangeShell
    {
        /// <summary>
        /// Constructor to instantiate <see cref="MmToInchRange3To5"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public MmToInchRange3To5(string name) : base(name)
        {
            // The whole-inch result is limited to 3 through 5. For example, 50 mm rounds to 2 and
            // is raised to 3.
            MinBound = 3;
            MaxBound = 5;
        }
    }
}
