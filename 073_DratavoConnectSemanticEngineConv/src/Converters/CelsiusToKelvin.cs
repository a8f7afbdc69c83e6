/*
 * Parses the first argument with invariant culture, allowing thousands separators, and adds
 * 273.15, returning text. For example, "1,000" gives "1273.15", and input that is missing or
 * cannot be parsed gives null.
 */
using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters;

internal class CelsiusToKelvin(string name) : Converter(name)
{
    public override object? Execute(string[] args)
    {
        if (args == null || args.Length == 0)
        {
            return null;
        }

        if (!float.TryParse(args[0], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out var val))
        {
            return null;
        }

        return (val + 273.15).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
