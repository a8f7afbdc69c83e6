/*
 * One firewall rule stored as flags plus local ports, which as ushort values range from 0 to
 * 65535.
 */
namespace Dratavo.Connect.Common.Cloning;

public class FirewallRuleInfo
{
    public string? RuleName { get; set; }
    public bool IsInbound { get; set; }
    public bool IsAllow { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsUdp { get; set; }
    public ushort[]? LocalPorts { get; set; }
}
