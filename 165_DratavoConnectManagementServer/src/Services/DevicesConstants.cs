using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services
{
    /// <summary>
    /// Constants shared by the device services.
    /// </summary>
    public static class DevicesConstants
    {
        /// <summary>
        /// Sort keys that sort on a device state property found through its semantic type (see
        /// DevicesDatabaseService.GetDeviceStatePropertiesForSortAndSearch). Compared ignoring case.
        /// </summary>
        public static readonly IReadOnlySet<string> DevicePropSortable =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "fqdn", "ipaddress", "macaddress", "serialnumber" };
    }
}
