/*
 * Gathers Protocol Adapter data for the clone manifest. When the MS database is reachable, it
 * merges the PA instances stored there into the manifest. Each installed Windows service that
 * appears in Installer.PAsList is then added as a component, provided its app settings yield a
 * component id.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Installer;

namespace Dratavo.Connect.Installer.Common.Services.Cloning;

/// <inheritdoc />
internal class PaInfoAssemblyStrategy : BaseInfoAssemblyStrategy
{
    /// <inheritdoc />
    public override string Name => "Protocol Adapters";

    /// <inheritdoc />
    public override async Task ExecuteAsync()
    {
        if (Context.MsDbAvailable)
        {
            var paComponents = 
                await Retry.DoAsync(() => SQLHelper.QueryPaInstancesInfoAsync(Context.MsConnStr, Context.CommonProductVersion),
                    Context.RetryInterval, 3);
            AddOrUpdateManifest(paComponents, (fromManifest, fromDb) =>
            {
                fromManifest.ComponentId = fromDb.ComponentId;
                // A null version from the database falls back to the common product version, which
                // is also passed to the query.
                fromManifest.ProductVersion = fromDb.ProductVersion ?? Context.CommonProductVersion;
                fromManifest.Fqdn = fromDb.Fqdn;
                fromManifest.Id = fromDb.Id;
                fromManifest.ClusterRole = fromDb.ClusterRole;
                fromManifest.ClusterState = fromDb.ClusterState;
                fromManifest.ClusterProtocolAdapterId = fromDb.ClusterProtocolAdapterId;
            });
        }

        // Names come from the enum values' ToString, so the Enum.Parse below can always map a
        // matched service name back.
        HashSet<string> acceptedServices = [.. Installer.PAsList.Select(x => x.ToString())];
        var installedPAs = Context.InstalledServices.Where(x => acceptedServices.Contains(x.ServiceName)).ToList();
        foreach (var windowsService in installedPAs)
        {
            var serviceEnum = Enum.Parse<ServiceNamesEnum>(windowsService.ServiceName);
            if (!InstallerExtras.TryGetComponentId(
                    Context.InstallerConfigs.ServiceConfigs[serviceEnum].AppSettingsDestinationPath,
                    out var componentId))
            {
                // Adapters without an id are skipped one at a time, and the remaining services are
                // still processed.
                Log.Warning(
                    "{ServiceNamesEnum} is installed but invalid due to missing component id, skipping...",
                    serviceEnum);
                continue;
            }

            PopulateComponentAsWindowsService<PaComponentInfo>(componentId, windowsService);
        }
    }
}
