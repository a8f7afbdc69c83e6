/*
 * Per-host snapshot of machine name, processor count, OS, .NET and runtime identifier, with a
 * firewall rule list that starts empty.
 */
namespace Dratavo.Connect.Common.Cloning;

public class HostInfo
{
    public List<FirewallRuleInfo> FirewallRules { get; set; } = new();
    public string? MachineName { get;set; }
    public int ProcessorCount { get; set; }
    public string? OsVersion { get; set; }
    public string? DotNetVersion { get; set; }
    public string? RuntimeIdentifier { get; set; }
}
