/*
 * Lists the regular and optional service names that the watchdog page registers.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.AdminUtility.Features.Watchdog;

public class WatchdogSettings
{
    public List<string> Services { get; set; } = new ();
    public List<string> OptionalServices { get; set; } = new();
}
