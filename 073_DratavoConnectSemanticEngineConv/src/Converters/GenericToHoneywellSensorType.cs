/*
 * Translates the generic sensor types gap, mark and none, in any letter case, into "Gap", "Top
 * Black Mark" and "Continuous".
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    internal class GenericToHoneywellSensorType : Converter
    {
        public GenericToHoneywellSensorType(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            string param1 = null;

            if (string.Equals(args[0], "gap", StringComparison.OrdinalIgnoreCase))
                param1 = "Gap";
            else if (string.Equals(args[0], "mark", StringComparison.OrdinalIgnoreCase))
                param1 = "Top Black Mark";
            else if (string.Equals(args[0], "none", StringComparison.OrdinalIgnoreCase))
                param1 = "Continuous";

            // Null comes back when the value matches none of the three names, which is the same
            // result as for a null or empty argument array.
            return param1;
        }

    }
}
