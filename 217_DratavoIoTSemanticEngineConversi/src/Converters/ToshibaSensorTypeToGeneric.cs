/*
 * Maps Toshiba sensor names to generic ones with case-insensitive comparison: gap becomes "Gap",
 * disable sensor becomes "None" and i-mark becomes "Mark".
 */
using System;

namespace Dratavo.IoT.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts from Toshiba Sensortype (Gap, Disable Sensor, I-Mark) to generic sensor types (Gap, None, Mark)
    /// </summary>
    internal class ToshibaSensorTypeToGeneric : Converter
    {
        public ToshibaSensorTypeToGeneric(string name) : base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            string param1 = null;
            if (string.Equals(args[0], "gap", StringComparison.OrdinalIgnoreCase))
                param1 = "Gap";
            else if (string.Equals(args[0], "disable sensor", StringComparison.OrdinalIgnoreCase))
                param1 = "None";
            else if (string.Equals(args[0], "i-mark", StringComparison.OrdinalIgnoreCase))
                param1 = "Mark";

            // Unmatched input returns null. HoneywellSensorTypeToGeneric differs here, since it
            // maps every unknown name to "Mark".
            return param1;
        }
    }
}
