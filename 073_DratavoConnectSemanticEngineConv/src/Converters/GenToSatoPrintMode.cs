/*
 * Maps a generic print mode to a boolean string, matching case-insensitively: "direct" becomes
 * "False" and "thermal" becomes "True". Any other value, or no argument, gives null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    internal class GenToSatoPrintMode : Converter
    {
        public GenToSatoPrintMode(string name) :
            base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;
            bool param1;
            if (string.Equals(args[0], "direct", StringComparison.OrdinalIgnoreCase))
                param1 = false;
            else if (string.Equals(args[0], "thermal", StringComparison.OrdinalIgnoreCase))
                param1 = true;
            else
                return null;

            // bool.ToString yields the capitalized forms "True" and "False", not lowercase ones.
            return param1.ToString();
        }

    }
}
