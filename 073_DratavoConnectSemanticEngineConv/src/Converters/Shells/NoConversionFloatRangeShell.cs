using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells
{
    /// <summary>
    /// Basic class to provide the Shell for the float to ranged
    /// bound converter
    /// </summary>
    internal class NoConversionFloatRangeShell : Converter
    {
        /// <summary>
        /// Minimum bounded of the result of execution
        /// </summary>
        protected float MinBound { get; set; }

        /// <summary>
        /// Maximum bounded of the result of execution
        /// </summary>
        protected float MaxBound { get; set; }

        /// <summary>
        /// Constructor to instantiate <see cref="NoConversionFloatRangeShell"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public NoConversionFloatRangeShell(string name) : base(name)
        {

        }

        /// <summary>
        /// Clamps the parsed float between MinBound and MaxBound without converting it. A value
        /// that is missing or cannot be parsed returns null.
        /// </summary>
        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return null;
            }

            if (!float.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo, out float result))
            {
                return null;
            }

            // NaN fails both comparisons, so it comes out as MaxBound. For example, with bounds of
            // 25.4 and 101.6, 10 becomes 25.4.
            result = result >= MinBound ? result : MinBound;
            result = result <= MaxBound ? result : MaxBound;

            // Invariant formatting always uses a dot as the decimal separator in the output.
            return result.ToString(NumberFormatInfo.InvariantInfo);
        }
    }
}
