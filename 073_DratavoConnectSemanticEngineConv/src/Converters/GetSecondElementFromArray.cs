/*
 * Returns the second argument unchanged and ignores the rest; a null array, or one with fewer than
 * two arguments, gives null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    internal class GetSecondElementFromArray : Converter
    {
        public GetSecondElementFromArray(string name) :
         base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length < 2)
                return null;
            return args[1];
        }

    }
}
