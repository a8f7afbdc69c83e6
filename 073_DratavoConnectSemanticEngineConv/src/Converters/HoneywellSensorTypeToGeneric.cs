using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts from Honeywell Sensortype (Gap, Continuous, Top Black Mark) to generic sensor types (Gap, None, Mark)
    /// </summary>
    internal class HoneywellSensorTypeToGeneric : Converter
    {
        public HoneywellSensorTypeToGeneric(string name) : base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            string param1 = null;
            if (string.Equals(args[0], "gap", StringComparison.OrdinalIgnoreCase))
                param1 = "Gap";
            else if (string.Equals(args[0], "continuous", StringComparison.OrdinalIgnoreCase))
                param1 = "None";
            else
                param1 = "Mark";

            return param1;
        }
    }
}
