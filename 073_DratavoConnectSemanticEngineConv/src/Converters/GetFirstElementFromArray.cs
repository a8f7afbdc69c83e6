/*
 * Returns the first argument unchanged, or null when the array is null or empty; any further
 * arguments are ignored.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    internal class GetFirstElementFromArray : Converter
    {
        public GetFirstElementFromArray(string name) :
         base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;
            return args[0];
        }

    }
}
