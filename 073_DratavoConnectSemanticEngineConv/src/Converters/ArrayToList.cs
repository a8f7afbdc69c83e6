/*
 * Wraps the arguments in a new List<string> and returns null when there are none; for ["a","b"]
 * the list holds "a" then "b".
 */
using System.Collections.Generic;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters;

[System.Diagnostics.CodeAnalysis.SuppressMessage(@"ReSharper", @"UnusedMember.Global")]
internal class ArrayToList(string name) : Converter(name)
{
    public override object? Execute(string[] args)
    {
        if (args == null || args.Length == 0)
        {
            return null;
        }

        return new List<string>(args);
    }
}
