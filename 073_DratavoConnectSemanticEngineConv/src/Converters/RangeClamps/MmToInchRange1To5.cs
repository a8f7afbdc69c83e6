using Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.RangeClamps
{
    /// <summary>
    /// Converter to convert from Mm to Inch and
    /// range bound between 1 and 5
    /// </summary>
    internal class MmToInchRange1To5 : MmToInchRangeShell
    {
        /// <summary>
        /// Constructor to instantiate <see cref="MmToInchRange1To5"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public MmToInchRange1To5(string name) : base(name)
        {
            // The whole-inch result is limited to 1 through 5. For example, 150 mm is about 5.9 in
            // and becomes 5.
            MinBound = 1;
            MaxBound = 5;
        }
    }
}
