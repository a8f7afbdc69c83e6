using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells
{
    /// <summary>
    /// Basic class to provide the Shell for the Mm to ranged bounded
    /// Inch converter
    /// </summary>
    internal class MmToInchRangeShell : Converter
    {
        /// <summary>
        /// Minimum bounded of the result of execution
        /// </summary>
        protected int MinBound { get; set; }

        /// <summary>
        /// Maximum bounded of the result of execution
        /// </summary>
        protected int MaxBound { get; set; }

        /// <summary>
        /// Constructor to instantiate <see cref="MmToInchRangeShell"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        protected MmToInchRangeShell(string name) : base(name)
        {

        }

        /// <summary>
        /// Converts millimetres to whole inches, then clamps the result between MinBound and
        /// MaxBound. A value that is missing or cannot be parsed returns null.
        /// </summary>
        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return null;
            }

            if (!float.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo, out float param))
            {
                return null;
            }

            // Rounds half away from zero. For example, 63.5 mm is exactly 2.5 in and rounds to 3,
            // while 50 mm is about 1.97 in and rounds to 2.
            double result = Math.Round(0.03937007874015748031496062992126 * param, 0, MidpointRounding.AwayFromZero);

            // The minimum is checked before the maximum, so an inverted pair of bounds gives
            // MaxBound.
            result = result >= MinBound ? result : MinBound;
            result = result <= MaxBound ? result : MaxBound;

            // The invariant format means whole values print without a decimal point, for example
            // "3".
            return result.ToString(NumberFormatInfo.InvariantInfo);
        }
    }
}
