/*
 * Keeps per-service inbound allow rules in the host firewall, one TCP and one UDP rule per service
 * name, with the actual firewall calls left to subclasses through AddRule, RemoveRule and
 * GetRuleList. AddRules and RemoveRules build each rule name from a fixed prefix plus the service
 * key, so both methods must agree on that naming to find the same rules again. Firewall errors
 * pass through CatchFirewallException, which rethrows them except under one container user
 * account.
 */
using Serilog;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Logging;
using System.Reflection;

namespace Dratavo.Connect.Installer.Common.Services;

public abstract class BaseFirewallService
{
    /// <summary>
    /// Rule names are this prefix, a space and the service key, e.g. "DRATAVO Connect Components
    /// web" for TCP and "DRATAVO Connect Components (UDP) web" for UDP.
    /// </summary>
    protected const string TcpRuleName = $"DRATAVO Connect Components";
    protected const string UdpRuleName = $"DRATAVO Connect Components (UDP)";

    /// <summary>
    /// GetCurrentMethod runs in the static initializer, so the declaring type is
    /// BaseFirewallService, and derived classes log through this same logger.
    /// </summary>
    protected static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

    public abstract void AddRule(FirewallRuleInfo info);

    public abstract void RemoveRule(string ruleName);

    public abstract List<FirewallRuleInfo> GetRuleList();

    /// <summary>
    /// TCP rules are processed first, then UDP; each non-empty entry yields one enabled inbound
    /// allow rule listing all of its ports.
    /// </summary>
    public void AddRules(Dictionary<string, int[]> servicePortMapTcp, Dictionary<string, int[]> servicePortMapUdp)
    {
        foreach (KeyValuePair<string, int[]> service in servicePortMapTcp)
        {
            // A service with no ports is skipped entirely, so any rule it already has is neither
            // removed nor replaced.
            if (service.Value.Length == 0)
            {
                continue;
            }

            var serviceRuleName = $"{TcpRuleName} {service.Key}";
            // Removing by name first lets repeated installs replace a rule instead of adding a
            // second copy.
            RemoveRule(serviceRuleName);
            ushort[] shortPorts = new ushort[service.Value.Length];
            for (int i = 0; i < service.Value.Length; i++)
            {
                // The cast keeps only the low 16 bits, so 70000 would become 4464.
                shortPorts[i] = (ushort)service.Value[i];
            }

            AddRule(new FirewallRuleInfo
            {
                RuleName = serviceRuleName,
                IsInbound = true,
                IsAllow = true,
                IsEnabled = true,
                IsUdp = false,
                LocalPorts = shortPorts
            });
        }

        foreach (KeyValuePair<string, int[]> service in servicePortMapUdp)
        {
            if (service.Value.Length == 0)
            {
                continue;
            }

            var serviceRuleName = $"{UdpRuleName} {service.Key}";
            RemoveRule(serviceRuleName);
            ushort[] shortPorts = new ushort[service.Value.Length];
            for (int i = 0; i < service.Value.Length; i++)
            {
                shortPorts[i] = (ushort)service.Value[i];
            }

            AddRule(new FirewallRuleInfo
            {
                RuleName = serviceRuleName,
                IsInbound = true,
                IsAllow = true,
                IsEnabled = true,
                IsUdp = true,
                LocalPorts = shortPorts
            });
        }
    }

    public void RemoveRules(string[] serviceNames)
    {
        Log.Debug("Cleaning up firewall rules");

        if (serviceNames.Length == 0)
        {
            Log.Debug("No firewall rules need removal");
            return;
        }

        // Both the TCP and the UDP name are removed for each service, whether or not either rule
        // exists.
        foreach (string serviceName in serviceNames)
        {
            var serviceRuleNameTcp = $"{TcpRuleName} {serviceName}";
            Log.Debug("Removing firewall rule {ServiceRuleNameTcp}", serviceRuleNameTcp);
            RemoveRule(serviceRuleNameTcp);

            var serviceRuleNameUdp = $"{UdpRuleName} {serviceName}";
            Log.Debug("Removing firewall rule {ServiceRuleNameUdp}", serviceRuleNameUdp);
            RemoveRule(serviceRuleNameUdp);
        }
    }

    /// <summary>
    /// Outside the container account the error is logged and rethrown to the caller; inside it,
    /// only a warning is logged and execution continues.
    /// </summary>
    protected static void CatchFirewallException(Exception exception, string message)
    {
        if (!IsRunningInDockerContainer())
        {
            Log.Error(exception, "{FirewallExceptionMessage}", message);
            throw exception;
        }

        Log.Warning("{Message}, running in Docker container", message);
    }

    private static bool IsRunningInDockerContainer() => Environment.UserName.Equals("ContainerAdministrator");
}
