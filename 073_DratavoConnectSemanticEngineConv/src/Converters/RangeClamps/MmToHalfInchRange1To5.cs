using Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.RangeClamps
{
    /// <summary>
    /// Converter to convert from Mm to HalfInch and
    /// range bound between 1 and 5
    /// </summary>
    internal class MmToHalfInchRange1To5 : MmToHalfInchRangeShell
    {
        /// <summary>
        /// Constructor to instantiate <see cref="MmToHalfInchRange1To5"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public MmToHalfInchRange1To5(string name) : base(name)
        {
            // After half-inch rounding, results fall between 1 and 5 inches. For example, 200 mm
            // is about 7.87 in and becomes 5.
            MinBound = 1;
            MaxBound = 5;
        }
    }
}
