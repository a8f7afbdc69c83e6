using System;
using System.Globalization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converter from TSC darkness values to generic percent values
    /// </summary>
    internal class TSCDarknessToPercent : Converter
    {
        /// <summary>
        /// Constructor to instantiate <see cref="TSCDarknessToPercent"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public TSCDarknessToPercent(string name) : base(name)
        {

        }

        /// <summary>
        /// Turns a TSC darkness level into a percent string. A value that is missing or not an
        /// integer returns null.
        /// </summary>
        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return null;
            }

            if (!int.TryParse(args[0], out int darkness))
            {
                return null;
            }

            // Computes darkness times 6.6 plus 1, rounded half away from zero. For example, 15
            // gives 100 and 0 gives 1.
            int result = (int)Math.Round(darkness * 6.6 + 1, 0, MidpointRounding.AwayFromZero);

            // The invariant culture keeps the digits free of any locale-specific formatting.
            return result.ToString(CultureInfo.InvariantCulture);
        }
    }
}
