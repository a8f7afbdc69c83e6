/*
 * Turns Sato bool text back into Direct or Thermal, the reverse of the generic-to-Sato mapping in
 * which direct gives False.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    internal class SatoToGenPrintMode : Converter
    {
        public SatoToGenPrintMode(string name) :
            base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;
            
            // Only text bool.TryParse accepts parses; false maps to Direct and true to Thermal.
            if (!bool.TryParse(args[0], out var retVal))
                return null;

            // bool.TryParse ignores case and surrounding white space, so " FALSE " also gives
            // Direct.
            if (!retVal)
                return "Direct";
            return "Thermal";
        }

    }
}
