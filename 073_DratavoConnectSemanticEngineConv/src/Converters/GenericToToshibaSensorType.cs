using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converter that converts from Generic Sensortype (gap, mark, none) to Toshiba sensor types (Gap, I-Mark, Disable Sensor)
    /// </summary>
    internal class GenericToToshibaSensorType : Converter
    {
        public GenericToToshibaSensorType(string name) :
          base(name)
        {
        }

        /// <summary>
        /// Any value other than gap, mark or none, in any case, returns null rather than passing
        /// the input through.
        /// </summary>
        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            string param1 = null;

            if (string.Equals(args[0], "gap", StringComparison.OrdinalIgnoreCase))
                param1 = "Gap";
            else if (string.Equals(args[0], "mark", StringComparison.OrdinalIgnoreCase))
                param1 = "I-Mark";
            else if (string.Equals(args[0], "none", StringComparison.OrdinalIgnoreCase))
                param1 = "Disable Sensor";

            return param1;
        }

    }
}
