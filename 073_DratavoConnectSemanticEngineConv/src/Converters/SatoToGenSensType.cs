/*
 * Converts Sato sensor labels back to the generic Gap, Mark and None names, the reverse of the
 * generic-to-Sato mapping that emits GAP, I-MARK and NONE.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Maps Sato sensor names gap, i-mark and none, ignoring case; other values yield null.
    /// </summary>
    internal class SatoToGenSensType : Converter
    {
        public SatoToGenSensType(string name) :
            base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;

            string param1 = null;

            if (string.Equals(args[0], "gap", StringComparison.OrdinalIgnoreCase))
            {
                // Output is title case, so "gap" sent to Sato as "GAP" comes back as "Gap".
                param1 = "Gap";
            }
            else if (string.Equals(args[0], "i-mark", StringComparison.OrdinalIgnoreCase))
            {
                // The hyphen is required: "imark" or "mark" does not match and yields null.
                param1 = "Mark";
            }
            else if (string.Equals(args[0], "none", StringComparison.OrdinalIgnoreCase))
                param1 = "None";

            return param1;
        }

    }
}
