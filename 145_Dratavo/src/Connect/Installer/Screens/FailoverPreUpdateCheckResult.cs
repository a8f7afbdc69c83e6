/*
 * Carries the outcome of a failover pre-update check: a success flag, the chosen MsUpdateScenario,
 * and the Fqdn and InstanceHostName strings, all set by the constructor and still writable
 * afterwards.
 */
using Dratavo.Connect.Installer.Common.Services.Clusterization;

namespace Dratavo.Connect.Installer.Screens;

internal class FailoverPreUpdateCheckResult
{
    /// <summary>
    /// Copies each argument into its property with no checks, so null strings are stored as given.
    /// </summary>
    internal FailoverPreUpdateCheckResult(bool success, MsUpdateScenario scenario, string fqdn, string instanceHostName)
    {
        Success = success;
        Scenario = scenario;
        Fqdn = fqdn;
        InstanceHostName = instanceHostName;
    }

    internal bool Success { get; set; }

    internal MsUpdateScenario Scenario { get; set; }

    internal string Fqdn { get; set; }

    internal string InstanceHostName { get; set; }
}
