/*
 * Folds Printronix sensor names into the generic Gap, Mark or None labels, ignoring case. Two
 * device names share each of Gap and Mark, so a generic value cannot be mapped back to a single
 * Printronix name.
 */
using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts from Printronix Sensortype (Gap, Mark, Advanced Notch, Disable) to generic sensor types (Gap, None, Mark)
    /// </summary>
    internal class PrintronixSensorTypeToGeneric : Converter
    {
        public PrintronixSensorTypeToGeneric(string name) : base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            string param1 = null;
            // "gap" and "advanced gap" both become Gap, and "mark" and "advanced notch" both
            // become Mark; text outside these five names, or a null argument, leaves param1 null.
            if (string.Equals(args[0], "gap", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "advanced gap", StringComparison.OrdinalIgnoreCase))
                param1 = "Gap";
            else if (string.Equals(args[0], "mark", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "advanced notch", StringComparison.OrdinalIgnoreCase))
                param1 = "Mark";
            else if (string.Equals(args[0], "disable", StringComparison.OrdinalIgnoreCase))
                param1 = "None";

            return param1;
        }
    }
}
