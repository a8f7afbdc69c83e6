/*
 * Holds the required and optional service name lists the watchdog page registers.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.AdminUtility.Features.Watchdog
{
    public class WatchdogSettings
    {
        public List<string> Services { get; set; } = new();

        public List<string> OptionalServices { get; set; } = new();
    }
}
