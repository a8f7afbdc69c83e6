/*
 * Checks a device type id against a fixed, case-sensitive set of ids exempt from licensing. Null,
 * empty or whitespace ids are never exempt.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Common;

public static class UnlicensedDevices
{
    public static bool IsDeviceTypeExemptFromLicense(string deviceTypeId)
    {
        return !string.IsNullOrWhiteSpace(deviceTypeId) && _exemptDeviceTypeIds.Contains(deviceTypeId);
    }

    private static readonly HashSet<string> _exemptDeviceTypeIds = new()
    {
        "epson-pic-agent",
        "connect-android-agent",
        "tcp-zebra-printer"
    };
}
