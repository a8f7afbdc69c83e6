/*
 * Turns a clone context into one display row per manifest host, listing component display names,
 * with "Database backups" first when SQL backups are restored there.
 */
using System.Linq;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Installer.Common.Services.Cloning;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

public record BackupHostViewModel(HostInfo Host, string[] ComponentNames)
{
    public static IEnumerable<BackupHostViewModel> Create(CloneContext context)
    {
        // The query is lazy, running when the caller enumerates it.
        return context.Manifest.Hosts.Select(host =>
        {
            IEnumerable<string> names = [.. context.GetComponentsByMachineName(host.Key).Select(x => x.DisplayName)];
            if (context.IsRestoringSqlBackups(host.Key))
            {
                names = names.Prepend("Database backups");
            }

            return new BackupHostViewModel(host.Value, names.ToArray());
        });
    }
}
