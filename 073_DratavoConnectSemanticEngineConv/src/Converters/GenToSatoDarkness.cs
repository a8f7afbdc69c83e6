/*
 * Converts the first argument to a whole number clamped to 1–99 and returns it as a string, or
 * null when the argument is missing or is not an integer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    internal class GenToSatoDarkness : Converter
    {
        public GenToSatoDarkness(string name) :
            base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;
            int retVal = 0;
            if (!Int32.TryParse(args[0], out retVal))
                return null;

            int maxLim = 99;
            int minLim = 1;
            // The top bound is applied first, then the bottom one: "150" gives "99", while "0" or
            // "-5" gives "1".
            int determinedMark = retVal > maxLim ? maxLim : retVal;
            determinedMark = determinedMark < minLim ? minLim : determinedMark;
            return determinedMark.ToString();
        }

    }
}
