/*
 * Translates the generic sensor types gap, mark and none, ignoring letter case, into the labels
 * "Gap", "Mark" and "Disable".
 */
using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    internal class GenericToPrintronixSensorType : Converter
    {
        public GenericToPrintronixSensorType(string name) :
          base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;


            string setting = null;

            if (string.Equals(args[0], "gap", StringComparison.OrdinalIgnoreCase))
            {
                setting = "Gap";
            }
            else if (string.Equals(args[0], "mark", StringComparison.OrdinalIgnoreCase))
            {
                setting = "Mark";
            }
            else if (string.Equals(args[0], "none", StringComparison.OrdinalIgnoreCase))
                setting = "Disable";
            // Any other input leaves setting at its initial null, and that null is returned just
            // as it is for an empty argument array.
            return setting;
        }
    }
}
