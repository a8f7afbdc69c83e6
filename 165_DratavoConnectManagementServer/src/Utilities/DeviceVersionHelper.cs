using System.Text.RegularExpressions;

namespace Dratavo.Connect.ManagementServer.Utilities;

public static class DeviceVersionHelper
{
    private static readonly TimeSpan ApiTypeRegexTimeout = GetRegexTimeoutSafe();
    private static readonly Regex ApiTypeRegex =
        new("^(?<oem>.+)@@(?<model>.+)@@(?<version>\\d+(?:\\.\\d+)?)",
            RegexOptions.Compiled | RegexOptions.CultureInvariant,
            ApiTypeRegexTimeout);

    public static bool ShouldUpdateDeviceTypeId(IReadOnlyList<string>? existingApiTypes, IReadOnlyList<string>? newDeviceApiTypes)
    {
        // Return false if either list is null
        if (existingApiTypes is null || newDeviceApiTypes is null)
            return false;

        var serverCount = existingApiTypes.Count;
        var newCount = newDeviceApiTypes.Count;

        // Fewer new types than server types → always no update
        if (serverCount > newCount)
            return false;

        // New has more types than server → always update
        if (serverCount < newCount)
            return true;

        // Equal counts → check if server list is a subset of new list (order-insensitive)
        var newSet = new HashSet<string>(newDeviceApiTypes);
        var isSubset = true;

        foreach (var existing in existingApiTypes)
        {
            if (!newSet.Contains(existing))
            {
                isSubset = false;
                break;
            }
        }

        // Subset → no new API types for the device (skip version checks)
        if (isSubset)
            return false;

        // Check if any existing type is lower than the corresponding one in the new list
        foreach (var type1String in existingApiTypes)
        {
            // Strings not in the expected shape are ignored on both sides.
            var m1 = ApiTypeRegex.Match(type1String);
            if (!m1.Success)
                continue;

            var oem = m1.Groups["oem"].Value;
            var model = m1.Groups["model"].Value;
            var version1 = m1.Groups["version"].Value;
            foreach (var type2String in newDeviceApiTypes)
            {
                var m2 = ApiTypeRegex.Match(type2String);
                if (!m2.Success)
                    continue;
                if (string.Equals(m2.Groups["oem"].Value, oem, StringComparison.Ordinal) &&
                    string.Equals(m2.Groups["model"].Value, model, StringComparison.Ordinal) &&
                    IsNewVersionHigher(m2.Groups["version"].Value, version1))
                {
                    return true;
                }
            }
        }

        // No higher version for a matching OEM/model → no update
        return false;
    }

    /// <summary>
    /// Versions compare as decimals, so "1.10" parses as 1.1 and is lower than "1.9"; a value that
    /// fails to parse never counts as higher.
    /// </summary>
    private static bool IsNewVersionHigher(string vNew, string vOld)
    {
        return double.TryParse(vNew, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var n1) &&
               double.TryParse(vOld, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var n2) &&
               n1 > n2;
    }

    /// <summary>
    /// Falls back to 500 ms when the setting is non-positive, too large or throws; Regex rejects a
    /// zero or negative timeout.
    /// </summary>
    private static TimeSpan GetRegexTimeoutSafe()
    {
        try
        {
            var timeoutMs = MSParameterInfo.RegexMatchTimeoutInMs;
            if (timeoutMs <= 0 || timeoutMs > int.MaxValue)
                return TimeSpan.FromMilliseconds(500);
            return TimeSpan.FromMilliseconds(timeoutMs);
        }
        catch
        {
            return TimeSpan.FromMilliseconds(500);
        }
    }
}
