/*
 * Manages Windows Firewall rules for services through the WindowsFirewallHelper library. Each rule
 * is named with a fixed TCP or UDP prefix, a space and a service name. AddRules replaces a
 * service's rule by removing any rule with the same name and then adding an inbound allow rule on
 * all three profiles. RemoveRules deletes both protocol variants for each service, and GetRuleList
 * finds rules by their prefix. Firewall failures go to CatchFirewallException, which logs and
 * rethrows unless the process runs under the container user name, where it only warns and lets the
 * caller continue.
 */
using Serilog;
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsFirewallHelper;
using FirewallProtocol = WindowsFirewallHelper.FirewallProtocol;

namespace Dratavo.IoT.Installer.Common;

public static class FireWallHelper
{
    private const string TcpRuleName = "DRATAVO Connect Components";

    private const string UdpRuleName = "DRATAVO Connect Components (UDP)";

    public static void AddRules(Dictionary<string, int[]> servicePortMapTcp, Dictionary<string, int[]> servicePortMapUdp)
    {
        foreach (var servicePortMap in servicePortMapTcp)
        {
            // A service with no ports is skipped entirely, so any rule it already has stays in
            // place.
            if (servicePortMap.Value.Length == 0) continue;
            var serviceRuleNameTcp = TcpRuleName + ' ' + servicePortMap.Key;
            // Removing first keeps reruns from stacking rules with the same name, but RemoveRule
            // deletes only the first match.
            RemoveRule(serviceRuleNameTcp);
            var ports = new ushort[servicePortMap.Value.Length];
            // The cast is unchecked, so out-of-range values wrap: 70000 becomes 4464 and -1
            // becomes 65535.
            for (var i = 0; i < servicePortMap.Value.Length; i++) ports[i] = (ushort) servicePortMap.Value[i];
            AddRule(serviceRuleNameTcp, ports, FirewallProtocol.TCP);
        }

        foreach (var servicePortMap in servicePortMapUdp)
        {
            if (servicePortMap.Value.Length == 0) continue;
            var serviceRuleNameUdp = UdpRuleName + ' ' + servicePortMap.Key;
            RemoveRule(serviceRuleNameUdp);
            var ports = new ushort[servicePortMap.Value.Length];
            for (var i = 0; i < servicePortMap.Value.Length; i++) ports[i] = (ushort) servicePortMap.Value[i];
            AddRule(serviceRuleNameUdp, ports, FirewallProtocol.UDP);
        }
    }

    public static void AddRule(string ruleName, ushort[] portNumbers, FirewallProtocol protocol)
    {
        try
        {
            var fwRule = FirewallManager.Instance.CreatePortRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, ruleName, FirewallAction.Allow, 0, protocol);
            fwRule.Direction = FirewallDirection.Inbound;
            fwRule.IsEnable = true;
            fwRule.LocalPorts = portNumbers;
            FirewallManager.Instance.Rules.Add(fwRule);
        }
        catch (Exception e)
        {
            CatchFirewallException(e, "Error adding firewall rule " + ruleName);
        }
    }

    /// <summary>
    /// Unlike the other overload, this one takes action, direction, enabled state and protocol from
    /// info, so it can add block or outbound rules. It does not remove an existing rule with the
    /// same name first.
    /// </summary>
    public static void AddRule(FirewallRuleInfo info)
    {
        try
        {
            var action = info.IsAllow ? FirewallAction.Allow : FirewallAction.Block;
            var protocol = info.IsUdp ? FirewallProtocol.UDP : FirewallProtocol.TCP;
            var fwRule = FirewallManager.Instance.CreatePortRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, info.RuleName, action, 0, protocol);
            fwRule.Direction = info.IsInbound ? FirewallDirection.Inbound : FirewallDirection.Outbound;
            fwRule.IsEnable = info.IsEnabled;
            fwRule.LocalPorts = info.LocalPorts;
            FirewallManager.Instance.Rules.Add(fwRule);
        }
        catch (Exception e)
        {
            CatchFirewallException(e, "Error adding firewall rule " + info.RuleName);
        }
    }

    public static void RemoveRules(string[] serviceNames)
    {
        Log.Debug("Cleaning up firewall rules");

        // The loop below does nothing for an empty array, so this branch only adds a log line.
        if (serviceNames.Length == 0)
        {
            Log.Debug("No firewall rules need removal");
        }

        // Both names are tried for every service, since RemoveRule just logs and returns when a
        // rule is absent.
        foreach (var serviceName in serviceNames)
        {
            //TCP
            var serviceRuleNameTcp = TcpRuleName + ' ' + serviceName;
            Log.Debug("Removing firewall rule {ServiceRuleNameTcp}", serviceRuleNameTcp);
            RemoveRule(serviceRuleNameTcp);

            //UDP
            var serviceRuleNameUdp = UdpRuleName + ' ' + serviceName;
            Log.Debug("Removing firewall rule {ServiceRuleNameUdp}", serviceRuleNameUdp);
            RemoveRule(serviceRuleNameUdp);
        }
    }

    public static void RemoveRule(string ruleName)
    {
        try
        {
            // Names are compared exactly, with case sensitivity.
            var fwRule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == ruleName);
            if (fwRule == null)
            {
                Log.Debug("No firewall rule found with name {RuleName}. Skipping", ruleName);
                return;
            }

            FirewallManager.Instance.Rules.Remove(fwRule);
        }
        catch (Exception e)
        {
            CatchFirewallException(e, "Error removing firewall rule " + ruleName);
        }
    }

    public static List<IFirewallRule> GetRuleList()
    {
        try
        {
            // UdpRuleName begins with TcpRuleName, so the first test already matches both kinds.
            // Any other rule whose name starts with that prefix is returned too.
            return FirewallManager.Instance.Rules.Where(x => x.Name.StartsWith(TcpRuleName) || x.Name.StartsWith(UdpRuleName)).ToList();
        }
        catch (Exception e)
        {
            CatchFirewallException(e, "Error getting firewall rule list");
            // This line is reached only inside a container, because elsewhere
            // CatchFirewallException rethrows.
            return [];
        }
    }

    private static void CatchFirewallException(Exception exception, string message)
    {
        // Outside a container, the exception propagates to the caller of the public method.
        if (!RunningInDockerContainer())
        {
            Log.Error(exception, "{FirewallExceptionMessage}", message);
            throw exception;
        }

        Log.Warning("{Message}, running in Docker container", message);
    }

    private static bool RunningInDockerContainer()
    {
        // Container detection rests only on the current user name equalling
        // ContainerAdministrator.
        return Environment.UserName.Equals("ContainerAdministrator");
    }

    /// <summary>
    /// Static field initializers run before any static method, so Log is set even though it is
    /// declared last.
    /// </summary>
    private static readonly ILogger Log = new LazyLogger(typeof(FireWallHelper));
}
