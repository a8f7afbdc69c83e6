/*
 * Maps TSC sensor names to generic values, comparing case-insensitively: gap becomes "Gap", black
 * mark becomes "Mark" and continuous becomes "None".
 */
using System;

namespace Dratavo.IoT.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts from TSC sensor types (Gap, Black Mark, Continuous) to Generic (gap, mark, none)
    /// </summary>
    internal class TSCSensorTypeToGeneric : Converter
    {
        public TSCSensorTypeToGeneric(string name) : base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            string param1 = null;

            if (string.Equals(args[0], "gap", StringComparison.OrdinalIgnoreCase))
                param1 = "Gap";
            else if (string.Equals(args[0], "black mark", StringComparison.OrdinalIgnoreCase))
                param1 = "Mark";
            else if (string.Equals(args[0], "continuous", StringComparison.OrdinalIgnoreCase))
                param1 = "None";

            // Names spelled with different spacing, such as "BlackMark", match nothing and return
            // null, as does an empty array.
            return param1;
        }
    }
}
