/*
 * Decides whether a device type needs no license by an exact, case-sensitive match of its id
 * against a fixed set; blank ids never qualify.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.Common;

public static class UnlicensedDevices
{
    private static readonly HashSet<string> _exemptDeviceTypeIds = new()
    {
        "epson-pic-agent",
        "connect-android-agent"
    };

    public static bool IsDeviceTypeExemptFromLicense(string deviceTypeId)
    {
        return !string.IsNullOrWhiteSpace(deviceTypeId) && _exemptDeviceTypeIds.Contains(deviceTypeId);
    }
}
