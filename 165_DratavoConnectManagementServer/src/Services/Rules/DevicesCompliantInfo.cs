/*
 * Device IDs split into a compliant set and a non-compliant set.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.Rules
{
    internal record DevicesCompliantInfo(HashSet<int> CompliantDeviceIds, HashSet<int> NonCompliantDeviceIds);
}
