/*
 * Maps a generic sensor type, compared case-insensitively, to an upper-case label: gap becomes
 * "GAP", mark becomes "I-MARK" and none becomes "NONE".
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    internal class GenToSatoSensType : Converter
    {
        public GenToSatoSensType(string name) :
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
                setting = "GAP";
            }
            else if (string.Equals(args[0], "mark", StringComparison.OrdinalIgnoreCase))
            {
                setting = "I-MARK";
            }
            else if (string.Equals(args[0], "none", StringComparison.OrdinalIgnoreCase))
                setting = "NONE";
            // An unrecognized value leaves setting at null, so callers get null both for bad input
            // and for a missing argument.
            return setting;
        }

    }
}
