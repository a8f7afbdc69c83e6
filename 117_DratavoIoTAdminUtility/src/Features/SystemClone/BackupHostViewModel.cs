/*
 * Turns a loaded backup's manifest into one row per host, pairing the host info with the display
 * names of that host's components.
 */
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Installer.Common.Services.Cloning;

namespace Dratavo.IoT.AdminUtility.Features.SystemClone;

public record BackupHostViewModel(HostInfo Host, string[] ComponentNames)
{
    public static IEnumerable<BackupHostViewModel> Create(CloneContext context)
    {
        return context.Manifest.Hosts
            .Select(host =>
            {
                var componentNames = context.GetComponentsByMachineName(host.Key)
                    .Select(x => x.DisplayName);

                if (context.IsRestoringSqlBackups(host.Key))
                {
                    // Prepended so the label comes first; for example, components A and B plus SQL
                    // backups give ["Database backups", "A", "B"].
                    componentNames = componentNames.Prepend("Database backups");
                }

                return new BackupHostViewModel(host.Value, componentNames.ToArray());
            });
    }
}
