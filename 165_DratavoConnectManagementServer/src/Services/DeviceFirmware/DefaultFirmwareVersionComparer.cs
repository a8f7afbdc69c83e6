/*
 * Compares two dotted numeric version strings component by component. It returns false instead of
 * a result when either string is blank or a compared component is not an integer. A private helper
 * pairs the components and pads the shorter version with "0", so "1.2" and "1.2.0" compare equal
 * with result 0.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.DeviceFirmware;

public static class DefaultFirmwareVersionComparer
{
    public static bool TryCompare(string a, string b, out int result)
    {
        result = 0;
        if (string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b))
            return false;

        var parseFirstVersion = a.Split('.');
        var parseSecondVersion = b.Split('.');

        // The first differing component decides, so "1.10" against "1.9" gives 1 because 10 > 9.
        // Components after that point, even non-numeric ones, are never parsed.
        foreach (var (aComponent, bComponent) in ZipMakeSameLength(parseFirstVersion, parseSecondVersion, "0"))
        {
            if (!int.TryParse(aComponent, out var aVersionComponent) ||
                !int.TryParse(bComponent, out var bVersionComponent))
                return false;

            if (aVersionComponent < bVersionComponent)
            {
                result = -1;
                return true;
            }
            if (aVersionComponent > bVersionComponent)
            {
                result = 1;
                return true;
            }
        }

        result = 0;
        return true;
    }

    private static IEnumerable<(T, T)> ZipMakeSameLength<T>(IEnumerable<T> a, IEnumerable<T> b, T extraElement)
    {
        using var aEnumerator = a.GetEnumerator();
        using var bEnumerator = b.GetEnumerator();

        while (aEnumerator.MoveNext())
        {
            if (bEnumerator.MoveNext())
                yield return (aEnumerator.Current, bEnumerator.Current);
            else
                yield return (aEnumerator.Current, extraElement);
        }

        // Runs only once a is exhausted, continuing b from where the first loop stopped.
        while (bEnumerator.MoveNext())
            yield return (extraElement, bEnumerator.Current);
    }

}
