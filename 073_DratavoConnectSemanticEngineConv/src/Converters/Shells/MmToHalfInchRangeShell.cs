using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters.Shells
{
    /// <summary>
    /// Basic class to provide the Shell for the Mm to ranged bounded
    /// HalfInch converter
    /// </summary>
    internal class MmToHalfInchRangeShell : Converter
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
        /// Constructor to instantiate <see cref="MmToHalfInchRangeShell"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        protected MmToHalfInchRangeShell(string name) : base(name)
        {

        }

        /// <summary>
        /// Converts millimetres to inches rounded to the nearest half, then clamps the result
        /// between MinBound and MaxBound.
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

            // The value is doubled, rounded to a whole number, then halved, which snaps it to half
            // inches. For example, 64 mm is about 2.52 in, doubled 5.04, rounded 5, giving 2.5.
            double result = Math.Round(0.03937007874015748031496062992126 * param * 2, 0, MidpointRounding.AwayFromZero) / 2;

            // The minimum is applied before the maximum, so if MinBound were greater than MaxBound
            // the result would be MaxBound.
            result = result >= MinBound ? result : MinBound;
            result = result <= MaxBound ? result : MaxBound;

            return result.ToString(NumberFormatInfo.InvariantInfo);
        }
    }
}
