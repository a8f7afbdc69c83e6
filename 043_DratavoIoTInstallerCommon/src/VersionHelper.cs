/*
 * Reads installed product versions through ProductVersionStore, either from its default location
 * or, for PA, from a Settings folder under a component path.
 */
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using System.IO;

namespace Dratavo.IoT.Installer.Common
{
    public static class VersionHelper
    {
        public static string? GetExistingVersionString(FileContainer? container = null)
        {
            var productVersionStore = new ProductVersionStore(Log.ForContext<ProductVersionStore>().Wrap(), container);
            return productVersionStore.GetProductVersion();
        }

        public static ProductVersion? GetExistingVersion(FileContainer? container = null)
            => new ProductVersion(GetExistingVersionString(container));

        public static ProductVersion? GetPAVersion(string? componentVersionPath, FileContainer ? container = null)
        {
            if (componentVersionPath is null)
            {
                return null;
            }

            // Path.Combine appends Settings, so a componentVersionPath of C:\X is read from
            // C:\X\Settings.
            var productVersionStore = new ProductVersionStore(Log.ForContext<ProductVersionStore>().Wrap(), Path.Combine(componentVersionPath, "Settings"), container);
            var version = productVersionStore.GetProductVersionForPA();
            // A stored version of exactly 2.4 is returned as null rather than as a ProductVersion,
            // as is a null componentVersionPath earlier.
            return version == "2.4" ? null : new ProductVersion(version);
        }
    }
}
