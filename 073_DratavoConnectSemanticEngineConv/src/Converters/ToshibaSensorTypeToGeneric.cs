using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converter from Toshiba Sensor Type numbers to
    /// corresponding generic sensor types
    /// </summary>
    internal class ToshibaSensorTypeToGeneric : Converter
    {
        /// <summary>
        /// Constructor to instantiate <see cref="ToshibaSensorTypeToGeneric"/>
        /// </summary>
        /// <param name="name">Converter Name</param>
        public ToshibaSensorTypeToGeneric(string name) : base(name)
        {

        }

        /// <summary>
        /// Maps a Toshiba sensor name to a generic label. Matching is case-insensitive and ordinal,
        /// so culture settings never change the outcome.
        /// </summary>
        public override object Execute(string[] args)
        {
            // A null or empty argument list yields null instead of throwing, so callers must
            // handle a missing result.
            if (args == null || args.Length == 0)
            {
                return null;
            }

            string result = null;

            if (string.Equals(args[0], "gap", StringComparison.OrdinalIgnoreCase))
            {
                result = "Gap";
            }
            else if (string.Equals(args[0], "disable sensor", StringComparison.OrdinalIgnoreCase))
            {
                result = "None";
            }
            else if (string.Equals(args[0], "i-mark", StringComparison.OrdinalIgnoreCase))
            {
                result = "Mark";
            }

            // Any text other than the three known names returns null, never an empty string.
            return result;
        }
    }
}
