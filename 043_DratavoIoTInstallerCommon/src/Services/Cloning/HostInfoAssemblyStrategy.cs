/*
 * Records the machine running the installer into the manifest's Hosts map, keyed by machine name
 * and reusing any existing entry. It stores processor count, OS, runtime version and identifier,
 * plus Connect-related firewall rules. It also reads the local product version, stores it as
 * Context.CommonProductVersion and passes it to the installer action factory. The File Store and
 * license strategies pass that value to their database queries.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.LocalSettings;

namespace Dratavo.IoT.Installer.Common.Services.Cloning;

internal class HostInfoAssemblyStrategy : BaseInfoAssemblyStrategy
{
	public override string Name => $"current host ({Environment.MachineName})";

	public override Task ExecuteAsync()
	{
		var machineName = Environment.MachineName;
		if (!Manifest.Hosts.TryGetValue(machineName, out var hostInfo))
		{
			hostInfo = new HostInfo
			{
				MachineName = machineName
			};
			Manifest.Hosts.Add(machineName, hostInfo);
		}

		hostInfo.ProcessorCount = Environment.ProcessorCount;
		hostInfo.OsVersion = Environment.OSVersion.ToString();
		hostInfo.DotNetVersion = Environment.Version.ToString();
		hostInfo.RuntimeIdentifier = RuntimeInformation.RuntimeIdentifier;
		var productStore =
			new ProductVersionStore(Log.Wrap());
		var s = productStore.GetProductVersion();
		Context.CommonProductVersion = new ProductVersion(s);
		Context.InstallerActionFactory.SetCompatibilityVersion(Context.CommonProductVersion);

		BackupFirewallRules(hostInfo);
		return Task.CompletedTask;
	}

	private void BackupFirewallRules(HostInfo host)
	{
		var fwRules = FireWallHelper.GetRuleList();
		if (fwRules.Count == 0)
		{
			Log.Information("No Firewall rule related to Connect found");
			return;
		}

		// Each rule is flattened to booleans. Outbound, non-Allow and non-UDP rules map IsInbound,
		// IsAllow and IsUdp to false.
		foreach (var firewallRule in fwRules)
		{
			Log.Information("Backing up firewall rule {S}", firewallRule.Name);
			var fw = new FirewallRuleInfo
			{
				RuleName = firewallRule.Name,
				IsInbound = firewallRule.Direction == WindowsFirewallHelper.FirewallDirection.Inbound,
				IsAllow = firewallRule.Action == WindowsFirewallHelper.FirewallAction.Allow,
				IsEnabled = firewallRule.IsEnable,
				IsUdp = firewallRule.Protocol == WindowsFirewallHelper.FirewallProtocol.UDP,
				LocalPorts = firewallRule.LocalPorts
			};
			host.FirewallRules.Add(fw);
		}
	}
}
