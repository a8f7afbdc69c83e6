/*
 * Creates, removes and lists Windows Firewall rules through the WindowsFirewallHelper library's
 * FirewallManager singleton. It maps between FirewallRuleInfo flags and the library's action,
 * protocol and direction values. Any exception in these operations is passed to
 * CatchFirewallException along with a message naming the operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using Dratavo.Connect.Common.Cloning;
using WindowsFirewallHelper;

namespace Dratavo.Connect.Installer.Common.Services;

/// <summary>
/// Windows Firewall Service for Windows-Specific Firewall operations
/// This class depends on WindowsFirewall library
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsFirewallService : BaseFirewallService
{
    public override void AddRule(FirewallRuleInfo info)
    {
        try
        {
            var fwAction = info.IsAllow ? FirewallAction.Allow : FirewallAction.Block;
            var fwProtocol = info.IsUdp ? FirewallProtocol.UDP : FirewallProtocol.TCP;

            // The rule applies to the Domain, Public and Private profiles at once.
            var port = FirewallManager.Instance.CreatePortRule(FirewallProfiles.Domain | FirewallProfiles.Public | FirewallProfiles.Private, info.RuleName, fwAction, 0, fwProtocol);

            port.Direction = info.IsInbound ? FirewallDirection.Inbound : FirewallDirection.Outbound;
            port.IsEnable = info.IsEnabled;
            port.LocalPorts = info.LocalPorts;

            // Direction, enabled state and local ports are set on the rule before this call, so
            // they are already in place when the rule is added to the firewall's collection.
            FirewallManager.Instance.Rules.Add(port);
        }
        catch (Exception e)
        {
            CatchFirewallException(e, $"Error adding firewall rule {info.RuleName}");
        }
    }

    public override void RemoveRule(string ruleName)
    {
        try
        {
            // Names must match exactly and case-sensitively, and only the first match is removed,
            // so any other rules with the same name stay.
            var rule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == ruleName);
            if (rule is null)
            {
                Log.Debug("No firewall rule found with name {RuleName}. Skipping", ruleName);
                return;
            }

            FirewallManager.Instance.Rules.Remove(rule);
        }
        catch (Exception e)
        {
            CatchFirewallException(e, $"Error removing firewall rule {ruleName}");
        }
    }

    public override List<FirewallRuleInfo> GetRuleList()
    {
        try
        {
            // Only rules whose names start with the TCP or UDP prefix from the base class are
            // returned, and rules of every other program are skipped.
            return [.. FirewallManager.Instance.Rules
                .Where(x => x.Name.StartsWith(TcpRuleName) || x.Name.StartsWith(UdpRuleName))
                .Select(x => new FirewallRuleInfo
                {
                    RuleName = x.Name,
                    IsInbound = x.Direction == FirewallDirection.Inbound,
                    IsAllow = x.Action == FirewallAction.Allow,
                    IsEnabled = x.IsEnable,
                    IsUdp = x.Protocol == FirewallProtocol.UDP,
                    LocalPorts = x.LocalPorts
                })
            ];
        }
        catch (Exception e)
        {
            CatchFirewallException(e, "Error getting firewall rule list");
            // A failure yields an empty list, the same result as finding no matching rules.
            return [];
        }
    }
}
