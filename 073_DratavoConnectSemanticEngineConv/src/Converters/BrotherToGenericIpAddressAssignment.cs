/*
 * Maps the first argument, ignoring case, to one of two generic IP-assignment values: AUTO, BOOTP,
 * DHCP or RARP give "Auto", and STATIC gives "Manual". A null or empty argument array returns
 * null, and only args[0] is read.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters;

[SuppressMessage(@"ReSharper", @"UnusedMember.Global")]
internal class BrotherToGenericIpAddressAssignment(string name) : Converter(name)
{
    private const string GenericAuto = @"Auto";
    private const string GenericManual = @"Manual";

    public override object? Execute(string[] args)
    {
        if (args == null || args.Length == 0)
        {
            return null;
        }

        string? result = null;

        // A null args[0] matches neither type pattern. Any unlisted text, such as "dhcp " with a
        // trailing space, also falls through. Both cases leave result null.
        switch (args[0])
        {
            case string ipAssignment
                when ipAssignment.Equals("AUTO", StringComparison.OrdinalIgnoreCase)
                  ||
                     ipAssignment.Equals("BOOTP", StringComparison.OrdinalIgnoreCase)
                  ||
                     ipAssignment.Equals("DHCP", StringComparison.OrdinalIgnoreCase)
                  ||
                     ipAssignment.Equals("RARP", StringComparison.OrdinalIgnoreCase):
                result = GenericAuto;
                break;
            case string ipAssignment
                when ipAssignment.Equals("STATIC", StringComparison.OrdinalIgnoreCase):
                result = GenericManual;
                break;
        }

        return result;
    }
}
