/*
 * Implements the firewall operations with iptables on the INPUT chain, tagging each rule with its
 * name through the comment match. Whether iptables can be run is checked once, on first use, and
 * when it cannot, adding and removing do nothing and listing returns an empty list. Removal works
 * through a bash loop over numbered rules, and listing parses the text output of iptables back
 * into rule objects.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Cloning;
using System.Text.RegularExpressions;

namespace Dratavo.Connect.Installer.Common.Services;

public partial class LinuxFirewallService : BaseFirewallService
{
    private const int CommandNotFoundErrorCode = 127;

    /// <summary>
    /// Lazy defers the version probe until the first add, remove or list call and caches the result
    /// per instance.
    /// </summary>
    private readonly Lazy<bool> isFirewallAvailable = new Lazy<bool>(CheckFirewallAvailability);

    private static bool CheckFirewallAvailability()
    {
        try
        {
            (int code, string _) = ShellExecute.ProcessAndReport("iptables", "--version", toleratedExitCode: CommandNotFoundErrorCode);
            // A nonzero exit code or any thrown exception both mark iptables as unavailable.
            if (code != 0)
            {
                Log.Warning("'iptables' table is not available, skipping firewall configuration");
                return false;
            }
        }
        catch (Exception)
        {
            Log.Warning("'iptables' table is not available, skipping firewall configuration");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Strips double and single quotes, backticks, dollar signs and backslashes, since the name is
    /// placed inside a quoted comment argument here and inside a bash command string in RemoveRule;
    /// a null name becomes empty.
    /// </summary>
    private static string SanitizeRuleName(string ruleName) =>
        Regex.Replace(ruleName ?? string.Empty, "[\"'`$\\\\]", string.Empty);

    public override void AddRule(FirewallRuleInfo info)
    {
        if (!isFirewallAvailable.Value)
        {
            return;
        }

        try
        {
            string protocol = info.IsUdp ? "udp" : "tcp";
            // Ports are joined with commas for multiport, e.g. 80 and 443 become "80,443".
            string ports = string.Join(',', info.LocalPorts);
            string url = info.IsAllow ? "ACCEPT" : "DROP";
            string comment = $"\"{SanitizeRuleName(info.RuleName)}\"";

            // -A appends the rule at the end of INPUT, and the sanitized name in the comment is
            // what RemoveRule and GetRuleList later match on.
            string arguments = $"-A INPUT -p {protocol} -m multiport --dports {ports} -m comment --comment {comment} -j {url}";
            (int code, string error) = ShellExecute.ProcessAndReport("iptables", arguments, toleratedExitCode: CommandNotFoundErrorCode);
            // A nonzero exit is turned into an exception carrying the error text so it reaches
            // CatchFirewallException.
            if (code != 0)
            {
                throw new Exception(error);
            }
        }
        catch (Exception ex)
        {
            CatchFirewallException(ex, $"Error adding firewall rule {info.RuleName}");
        }
    }

    public override void RemoveRule(string ruleName)
    {
        if (!isFirewallAvailable.Value)
        {
            return;
        }

        try
        {
            // Deletes by rule number: the INPUT listing is searched for the exact comment, and each
            // matching number is passed to -D, highest first. The exit code is ignored, so a missing rule is
            // no error.
            string arguments = "-c \"for n in $(iptables -L INPUT --line-numbers | grep -F -- '/* " + SanitizeRuleName(ruleName) + " */' | awk '{print $1}' | sort -rn); do iptables -D INPUT $n; done\"";
            ShellExecute.ProcessAndReport("/bin/bash", arguments, toleratedExitCode: 1);
        }
        catch (Exception ex)
        {
            CatchFirewallException(ex, $"Error adding firewall rule {ruleName}");
        }
    }

    /// <summary>
    /// Group 1 is the target, group 2 the protocol, group 3 the port list and group 4 the comment
    /// text; Multiline anchors each match to one listing line, and matching times out after 1000
    /// ms.
    /// </summary>
    [GeneratedRegex(@"^(\w+)\s+(\w+).*multiport\sdports\s*(.*)\/\*\s(.+)\s\*\/$",
        RegexOptions.Multiline | RegexOptions.Compiled, 1000)]
    private static partial Regex IpTableListRegex();

    public override List<FirewallRuleInfo> GetRuleList()
    {
        if (!isFirewallAvailable.Value)
        {
            return new List<FirewallRuleInfo>();
        }

        (int code, string details) = ShellExecute.ProcessAndReport("iptables", "-L INPUT -n");
        if (code != 0)
        {
            return new List<FirewallRuleInfo>();
        }

        List<FirewallRuleInfo> ruleList = new List<FirewallRuleInfo>();

        var regex = IpTableListRegex();
        MatchCollection matches = regex.Matches(details);
        foreach (Match match in matches)
        {
            if (!match.Success || match.Groups.Count < 5)
            {
                continue;
            }

            try
            {
                // Every parsed rule is reported as inbound and enabled, since only INPUT is listed
                // and the listing has no disabled state.
                ruleList.Add(new FirewallRuleInfo
                {
                    RuleName = match.Groups[4].Value.Trim(),
                    IsInbound = true,
                    IsEnabled = true,
                    IsAllow = match.Groups[1].Value.Trim() == "ACCEPT",
                    IsUdp = match.Groups[2].Value.Trim() == "udp",
                    LocalPorts = match.Groups[3].Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(ushort.Parse).ToArray()
                });
            }
            catch (Exception ex)
            {
                // A port that does not parse as ushort drops only that rule from the result;
                // parsing continues with the next line.
                Log.Error(ex, "Failed to parse firewall rule from iptables");
            }
        }

        return ruleList;
    }
}
