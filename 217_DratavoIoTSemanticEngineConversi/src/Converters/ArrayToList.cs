/*
 * Copies all arguments into a new list of strings; null or empty input gives null instead of an
 * empty list.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.SemanticEngine.Conversions.Converters
{
    class ArrayToList : Converter
    {
        public ArrayToList(string name) : base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return null;
            }

            return new List<string>(args);
        }
    }
}
