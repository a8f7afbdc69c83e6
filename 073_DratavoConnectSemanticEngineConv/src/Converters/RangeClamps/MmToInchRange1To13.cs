using Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.RangeClamps
{
    /// <summary>
    /// Converter to convert from Mm to Inch and
    /// range bound between 1 and 13
    /// </summary>
    internal class MmToInchRange1To13 : MmToInchRangeShell
    {
        /// <summary>
        /// Constructor to instantiate <see cref="MmToInchRange1To13"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public MmToInchRange1To13(string name) : base(name)
        {
            // The whole-inch result is limited to 1 through 13. For example, 400 mm is about 15.7
            // in and becomes 13.
            MinBound = 1;
            MaxBound = 13;
        }
    }
}
