/*
 * Records the current machine in the manifest's Hosts map, keyed by machine name. It creates the
 * entry on first visit, otherwise it refreshes the processor, OS, runtime and .NET details. It
 * also reads the installed product version into Context.CommonProductVersion and passes it to the
 * installer action factory. Finally it copies the firewall rules reported by the firewall service
 * onto the host. All work is synchronous, so the returned task is already complete.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Installer.Common.Services.Cloning;

internal class HostInfoAssemblyStrategy : BaseInfoAssemblyStrategy
{
    public override string Name => "current host (" + Environment.MachineName + ")";

    public override Task ExecuteAsync()
    {
        var machineName = Environment.MachineName;
        if (!Manifest.Hosts.TryGetValue(machineName, out var hostInfo))
        {
            hostInfo = new HostInfo { MachineName = machineName };
            Manifest.Hosts.Add(machineName, hostInfo);
        }

        hostInfo.ProcessorCount = Environment.ProcessorCount;
        hostInfo.OsVersion = Environment.OSVersion.ToString();
        hostInfo.DotNetVersion = Environment.Version.ToString();
        hostInfo.RuntimeIdentifier = RuntimeInformation.RuntimeIdentifier;

        // Resolve compatibility version from product version
        var productVersionStore = new ProductVersionStore(Log.Wrap(), null);
        // The file-store and license strategies pass Context.CommonProductVersion to their SQL
        // queries, so they rely on this value having been set here.
        Context.CommonProductVersion = new ProductVersion(productVersionStore.GetProductVersion());
        Context.InstallerActionFactory.SetCompatibilityVersion(Context.CommonProductVersion);

        // Init other host systems
        BackupFirewallRules(hostInfo);

        return Task.CompletedTask;
    }

    private void BackupFirewallRules(HostInfo host)
    {
        var rules = Context.FirewallService.GetRuleList();
        if (rules.Count == 0)
        {
            Log.Information("No Firewall rule related to Connect found");
            return;
        }

        // Appends to whatever the host entry already holds, so a host reused from the manifest
        // keeps its earlier rules.
        host.FirewallRules.AddRange(rules);
    }
}
