using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converter from TSC Sensor Type numbers to
    /// corresponding generic sensor types
    /// </summary>
    internal class TSCSensorTypeToGeneric : Converter
    {
        /// <summary>
        /// Constructor to instantiate <see cref="TSCSensorTypeToGeneric"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public TSCSensorTypeToGeneric(string name) : base(name)
        {

        }

        /// <summary>
        /// Maps a TSC sensor name to a generic label. The case-insensitive ordinal comparison means
        /// "GAP" and "gap" give the same result.
        /// </summary>
        public override object Execute(string[] args)
        {
            // A null or empty argument list returns null rather than throwing.
            if (args == null || args.Length == 0)
            {
                return null;
            }

            string result = null;
            if (string.Equals(args[0], "gap", StringComparison.OrdinalIgnoreCase))
            {
                result = "Gap";
            }
            else if (string.Equals(args[0], "black mark", StringComparison.OrdinalIgnoreCase))
            {
                result = "Mark";
            }
            else if (string.Equals(args[0], "continuous", StringComparison.OrdinalIgnoreCase))
            {
                result = "None";
            }

            // Unrecognised names return null, and only the first argument is ever read.
            return result;
        }
    }
}
